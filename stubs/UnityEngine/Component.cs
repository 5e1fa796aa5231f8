// Stand-in for the Unity engine (UnityEngine.Component): only the members the SDK calls.
namespace UnityEngine
{
	/// <summary>A part of a game object.</summary>
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform { get { return gameObject.transform; } }

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>() where T : class
		{
			return gameObject.GetComponent<T>();
		}
	}
}
