// Stand-in for the Unity engine (UnityEngine.Texture).
namespace UnityEngine
{
	/// <summary>Base of the textures.</summary>
	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}
}
