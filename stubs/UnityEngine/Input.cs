// Stand-in for the Unity engine (UnityEngine.Input); the host sets this frame's input.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Keyboard, mouse, touch and accelerometer input.</summary>
	public static class Input
	{
		private static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		private static readonly HashSet<int> mouseButtonsDown = new HashSet<int>();

		/// <summary>The mouse position in pixels from the bottom left; settable by the host.</summary>
		public static Vector3 mousePosition { get; set; }

		/// <summary>Host side: the key goes down in the next frame.</summary>
		public static void PressKey(KeyCode key)
		{
			keysDown.Add(key);
		}

		/// <summary>Host side: the key is held (or released) from the next frame on.</summary>
		public static void HoldKey(KeyCode key, bool held)
		{
			if (held)
				keysHeld.Add(key);
			else
				keysHeld.Remove(key);
		}

		/// <summary>Host side: the mouse button goes down at the position in the next frame.</summary>
		public static void ClickMouse(int button, Vector3 position)
		{
			mousePosition = position;
			mouseButtonsDown.Add(button);
		}

		internal static void EndFrame()
		{
			keysDown.Clear();
			mouseButtonsDown.Clear();
		}

		public static bool GetKey(KeyCode key) { return keysHeld.Contains(key) || keysDown.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return mouseButtonsDown.Contains(button); }
		public static bool anyKey { get { return keysHeld.Count > 0 || anyKeyDown; } }
		public static bool anyKeyDown { get { return keysDown.Count > 0 || mouseButtonsDown.Count > 0; } }
		public static int touchCount { get { return 0; } }
		public static int accelerationEventCount { get { return 0; } }
		public static AccelerationEvent GetAccelerationEvent(int index) { return new AccelerationEvent(); }
	}
}
