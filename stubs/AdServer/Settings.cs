// Part of the ad network stand-in (not the real ad network).
using System.Collections.Generic;

namespace AdServer
{
	/// <summary>
	/// The stand-in's settings and campaigns, read from settings.json. Tests may change them between requests.
	/// </summary>
	public class Settings
	{
		/// <summary>
		/// When not 0, every login is answered with this errorCode.
		/// </summary>
		public int LoginErrorCode { get; set; }

		/// <summary>
		/// The errorCode given to each tracked ad contact (0: accepted).
		/// </summary>
		public int TrackingErrorCode { get; set; }

		/// <summary>
		/// Whether pings are answered with HTTP 500.
		/// </summary>
		public bool PingFails { get; set; }

		/// <summary>
		/// How many user-matching URLs a login hands out.
		/// </summary>
		public int UserMatchingCount { get; set; }

		/// <summary>
		/// The version answered on /sdkversion.
		/// </summary>
		public SdkVersionSettings SdkVersion { get; set; } = new SdkVersionSettings();

		/// <summary>
		/// The timings and caps handed out with each login.
		/// </summary>
		public SessionSettings Session { get; set; } = new SessionSettings();

		/// <summary>
		/// The campaigns, at most one for each ad space id.
		/// </summary>
		public List<Campaign> Campaigns { get; set; } = new List<Campaign>();
	}
}
