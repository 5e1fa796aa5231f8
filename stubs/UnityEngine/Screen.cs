// Stand-in for the Unity engine (UnityEngine.Screen); the host sets the size.
namespace UnityEngine
{
	/// <summary>The screen.</summary>
	public static class Screen
	{
		public static int width { get; set; } = 1024;
		public static int height { get; set; } = 768;
		public static bool fullScreen { get; set; }
	}
}
