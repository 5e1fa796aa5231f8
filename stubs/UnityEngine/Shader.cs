// Stand-in for the Unity engine (UnityEngine.Shader).
namespace UnityEngine
{
	/// <summary>A shader.</summary>
	public class Shader : Object
	{
	}
}
