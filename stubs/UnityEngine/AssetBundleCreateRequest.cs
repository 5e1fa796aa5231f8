// Stand-in for the Unity engine (UnityEngine.AssetBundleCreateRequest): done at once.
namespace UnityEngine
{
	/// <summary>The loading of an asset bundle.</summary>
	public class AssetBundleCreateRequest
	{
		internal AssetBundleCreateRequest(AssetBundle assetBundle)
		{
			this.assetBundle = assetBundle;
		}

		public bool isDone { get { return true; } }

		public AssetBundle assetBundle { get; private set; }
	}
}
