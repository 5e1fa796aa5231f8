// Part of the ad network stand-in (not the real ad network).
namespace AdServer
{
	/// <summary>
	/// The timings and caps a login hands out in its data (wire names: these names in camelCase).
	/// </summary>
	public class SessionSettings
	{
		/// <summary>
		/// Whether the SDK should report contacts without exposure too.
		/// </summary>
		public bool TrackNoneContacts { get; set; }

		/// <summary>
		/// Seconds between pings.
		/// </summary>
		public double SessionPingInterval { get; set; }

		/// <summary>
		/// Seconds between tracking reports.
		/// </summary>
		public double TrackingInterval { get; set; }

		/// <summary>
		/// Cool-off period in seconds.
		/// </summary>
		public double CoolOffPeriod { get; set; }

		/// <summary>
		/// Least exposure in seconds that counts.
		/// </summary>
		public double ExposureThresholdMin { get; set; }

		/// <summary>
		/// Most exposure in seconds that counts.
		/// </summary>
		public double ExposureThresholdMax { get; set; }

		/// <summary>
		/// Least visible share of the ad space's area.
		/// </summary>
		public double MinAreaPercentage { get; set; }

		/// <summary>
		/// Least share of the screen the ad space must cover.
		/// </summary>
		public double MinScreenPercentage { get; set; }

		/// <summary>
		/// Largest viewing angle in degrees.
		/// </summary>
		public double AngleThreshold { get; set; }

		/// <summary>
		/// Seconds without input after which the user counts as inactive.
		/// </summary>
		public double UserInactivityCap { get; set; }

		/// <summary>
		/// Most ad contacts a session.
		/// </summary>
		public uint AdContactSessionMax { get; set; }

		/// <summary>
		/// Most ad contacts an hour.
		/// </summary>
		public uint AdContactHourMax { get; set; }

		/// <summary>
		/// Seconds between content updates.
		/// </summary>
		public double AdUpdateInterval { get; set; }
	}
}
