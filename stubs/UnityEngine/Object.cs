// Stand-in for the Unity engine (UnityEngine.Object): only the members the SDK calls.
namespace UnityEngine
{
	/// <summary>Base of all engine objects.</summary>
	public class Object
	{
		private string objectName = "";

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public HideFlags hideFlags { get; set; }

		/// <summary>Destroys a game object or a component, delivering OnDisable and OnDestroy.</summary>
		public static void Destroy(Object obj)
		{
			if (obj is GameObject)
				FrameLoop.DestroyGameObject((GameObject)obj);
			else if (obj is Component)
				FrameLoop.DestroyComponent((Component)obj);
		}
	}
}
