// Part of the ad network stand-in (not the real ad network).
namespace AdServer
{
	/// <summary>
	/// The SDK version the stand-in answers on /sdkversion.
	/// </summary>
	public class SdkVersionSettings
	{
		/// <summary>
		/// Major version.
		/// </summary>
		public int Major { get; set; }

		/// <summary>
		/// Minor version.
		/// </summary>
		public int Minor { get; set; }

		/// <summary>
		/// Revision.
		/// </summary>
		public int Revision { get; set; }
	}
}
