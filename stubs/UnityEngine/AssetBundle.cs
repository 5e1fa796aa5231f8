// Stand-in for the Unity engine (UnityEngine.AssetBundle): loads nothing; its main asset is empty.
namespace UnityEngine
{
	/// <summary>A bundle of assets.</summary>
	public class AssetBundle : Object
	{
		public Object mainAsset { get { return null; } }

		/// <summary>Frees the bundle; the stand-in holds nothing to free.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
		}

		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
		{
			return new AssetBundleCreateRequest(new AssetBundle());
		}
	}
}
