// Stand-in for the Unity engine (UnityEngine.MonoBehaviour).
namespace UnityEngine
{
	/// <summary>Base of the scripts whose messages the frame loop delivers by name.</summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
	}
}
