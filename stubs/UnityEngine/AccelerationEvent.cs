// Stand-in for the Unity engine (UnityEngine.AccelerationEvent).
namespace UnityEngine
{
	/// <summary>One accelerometer reading.</summary>
	public struct AccelerationEvent
	{
		public Vector3 acceleration;
		public float deltaTime;
	}
}
