// Stand-in for the Unity engine (UnityEngine.SerializeField).
namespace UnityEngine
{
	/// <summary>Marks a non-public field as serialized by the editor.</summary>
	[System.AttributeUsage(System.AttributeTargets.Field)]
	public class SerializeField : System.Attribute
	{
	}
}
