// Stand-in for the Unity engine (UnityEngine.Transform): only the members the SDK calls.
namespace UnityEngine
{
	/// <summary>Position and parent of a game object.</summary>
	public class Transform : Component
	{
		public Vector3 position;

		public Transform parent;
	}
}
