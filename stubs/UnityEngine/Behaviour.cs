// Stand-in for the Unity engine (UnityEngine.Behaviour): only the members the SDK calls.
namespace UnityEngine
{
	/// <summary>A component that can be enabled and disabled.</summary>
	public class Behaviour : Component
	{
		private bool isEnabled = true;

		/// <summary>Enabling or disabling delivers OnEnable or OnDisable, as the engine does.</summary>
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value)
					return;
				isEnabled = value;
				if (gameObject.activeSelf)
					FrameLoop.SendEnabled(this, value);
			}
		}
	}
}
