// Stand-in for the Unity engine (UnityEngine.AudioSource): plays nothing.
namespace UnityEngine
{
	/// <summary>A sound source.</summary>
	public class AudioSource : Behaviour
	{
	}
}
