// Stand-in for the Unity engine (UnityEngine.TextureFormat): only the formats the SDK names.
namespace UnityEngine
{
	/// <summary>Texture formats.</summary>
	public enum TextureFormat
	{
		RGBA32 = 4,
		DXT1 = 10
	}
}
