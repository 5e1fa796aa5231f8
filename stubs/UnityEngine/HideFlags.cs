// Stand-in for the Unity engine (UnityEngine.HideFlags): only the flags the SDK names.
namespace UnityEngine
{
	/// <summary>Object hiding and saving flags.</summary>
	public enum HideFlags
	{
		None = 0,
		HideAndDontSave = 61
	}
}
