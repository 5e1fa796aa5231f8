// Stand-in for the Unity engine (UnityEngine.GUIStyle).
namespace UnityEngine
{
	/// <summary>The look of a GUI element.</summary>
	public class GUIStyle
	{
		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			contentOffset = other.contentOffset;
		}

		public float lineHeight { get { return 15f; } }

		public Vector2 contentOffset { get; set; }
	}
}
