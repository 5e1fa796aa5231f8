// Stand-in for the Unity engine (UnityEngine.KeyCode): only the keys the SDK names.
namespace UnityEngine
{
	/// <summary>Key codes.</summary>
	public enum KeyCode
	{
		None = 0,
		PageUp = 280,
		PageDown = 281,
		F1 = 282
	}
}
