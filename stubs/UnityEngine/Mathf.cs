// Stand-in for the Unity engine (UnityEngine.Mathf): only the members the SDK calls.
namespace UnityEngine
{
	/// <summary>Float maths.</summary>
	public static class Mathf
	{
		public static float Ceil(float f) { return (float)System.Math.Ceiling(f); }
	}
}
