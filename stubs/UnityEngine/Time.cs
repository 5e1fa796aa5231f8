// Stand-in for the Unity engine (UnityEngine.Time); the host's frame loop sets the time.
namespace UnityEngine
{
	/// <summary>The time of the current frame.</summary>
	public static class Time
	{
		/// <summary>Seconds since the start; settable by the host.</summary>
		public static float time { get; set; }
	}
}
