// Stand-in for the Unity engine (UnityEngine.GameObject): only the members the SDK calls.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>An object of the scene, holding components.</summary>
	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		private bool active = true;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			FrameLoop.Add(this);
		}

		public Transform transform { get; private set; }

		public bool activeSelf { get { return active; } }

		/// <summary>Activating or deactivating delivers OnEnable or OnDisable to the enabled behaviours.</summary>
		public void SetActive(bool value)
		{
			if (active == value)
				return;
			active = value;
			foreach (Component component in components.ToArray())
			{
				if (component is Behaviour && ((Behaviour)component).enabled)
					FrameLoop.SendEnabled((Behaviour)component, value);
			}
		}

		public T GetComponent<T>() where T : class
		{
			foreach (Component component in components)
			{
				if (component is T)
					return component as T;
			}
			return null;
		}

		/// <summary>Adds a component; a MonoBehaviour gets Awake, OnEnable and Start in the next frame.</summary>
		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}
	}
}
