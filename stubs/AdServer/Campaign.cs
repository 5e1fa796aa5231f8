// Part of the ad network stand-in (not the real ad network).
namespace AdServer
{
	/// <summary>
	/// One campaign: the creative served for one ad space id.
	/// </summary>
	public class Campaign
	{
		/// <summary>
		/// The ad space id it is served for (wire name "adspaceid").
		/// </summary>
		public int AdSpaceId { get; set; }

		/// <summary>
		/// The banner id, distinct for each campaign.
		/// </summary>
		public int BannerId { get; set; }

		/// <summary>
		/// The creative's file name in the creatives folder.
		/// </summary>
		public string File { get; set; }

		/// <summary>
		/// The ad's category.
		/// </summary>
		public int Category { get; set; }

		/// <summary>
		/// The ad format id (the SDK's AdFormat).
		/// </summary>
		public int AdFormatId { get; set; }

		/// <summary>
		/// Width in pixels.
		/// </summary>
		public int Width { get; set; }

		/// <summary>
		/// Height in pixels.
		/// </summary>
		public int Height { get; set; }

		/// <summary>
		/// Whether the SDK may cache the creative.
		/// </summary>
		public bool Cacheable { get; set; }
	}
}
