/*
 * Checks tracking of ad spaces showing the OGG video: view time builds while the ad is on screen,
 * a contact is sent past the threshold, a cool off follows, caps stop further contacts, and the ad
 * network's error codes lead to resending, new login or new content. ShowVideo starts each test
 * with the same content so only the settings differ.
 */
using UnityEngine;
using Xunit;

namespace SolveTo.Tests
{
	/// <summary>Job 6: visibility measured while the ad is on screen, and ad contacts sent for video content.</summary>
	public class TrackingTests : SdkTest
	{
		/// <summary>Starts an ad space showing the OGG video content of category AD_VISIBILITY.</summary>
		private static AdSpaceGUI ShowVideo(float exposureThresholdMax = 1)
		{
			// The threshold is set before the manager starts so the server's session settings
			// carry it.
			Game.Network.Settings.Session.ExposureThresholdMax = exposureThresholdMax;
			Game.AddAdManager();
			AdSpaceGUIComponent video = Game.AddAdSpace("Video", 1005);
			Assert.True(Game.RunUntil(() => Game.ShowsAd(video)));
			return Game.AdSpaceOf(video);
		}

		[Fact]
		public void VideoSeenPastTheThresholdSendsAnAdContact()
		{
			int impressions = Game.Network.Impressions;
			AdSpaceGUI adSpace = ShowVideo(2);
			Game.Run(1);
			Assert.True(adSpace.IsTracking());
			// After one second in view the content counts more than half a second of view time.
			Assert.True(adSpace.AdContent.GetCurrentViewTime() > 0.5f);

			// One contact raises the session, hour, ad space and content counters to 1 each and is
			// later followed by an impression.
			Assert.True(Game.RunUntil(() => AdManager.AdContactCountSession == 1));

			Assert.Single(Game.Network.Contacts);
			Assert.Contains("\"adSpaceInstanceID\":" + adSpace.AdSpaceInstanceID, Game.Network.Contacts[0]);
			Assert.Equal(1, AdManager.AdContactCountHour);
			Assert.Equal(1, adSpace.AdContactCounter);
			Assert.Equal(1, adSpace.AdContent.GetNumOfAdContact());
			Assert.True(adSpace.exposures >= 1);
			Assert.True(Game.RunUntil(() => Game.Network.Impressions == impressions + 1));
		}

		[Fact]
		public void AdLessThanMinAreaOnScreenIsNotTracked()
		{
			Game.AddAdManager();
			AdSpaceGUIComponent half = Game.AddAdSpace("Half", 1005, 0, 0.5f);
			// The 320 wide ad shifted 160 pixels left has half its area off screen, under the
			// minimum, so no view time builds.
			half.pixelInset = new Vector2(-160, 0);
			Assert.True(Game.RunUntil(() => Game.ShowsAd(half)));

			Game.Run(2);

			Assert.False(Game.AdSpaceOf(half).IsTracking());
			Assert.Equal(0f, Game.AdSpaceOf(half).totalViewTime);
		}

		[Fact]
		public void ContactStartsACoolOffThenTrackingResumes()
		{
			Game.Network.Settings.Session.CoolOffPeriod = 5;
			AdSpaceGUI adSpace = ShowVideo();
			Assert.True(Game.RunUntil(() => AdManager.AdContactCountSession == 1));
			Assert.True(adSpace.IsCoolOff());
			float viewTime = adSpace.totalViewTime;

			Game.Run(3);
			// During the 5 second cool off view time stays where it was.
			Assert.Equal(viewTime, adSpace.totalViewTime);

			Assert.True(Game.RunUntil(() => adSpace.totalViewTime > viewTime));
			Assert.False(adSpace.IsCoolOff());
		}

		/// <summary>
		/// Each case caps contacts at 1, once by hour and once by session, so one cap alone stops a
		/// second contact over 6 seconds with a 1 second cool off.
		/// </summary>
		[Theory]
		[InlineData(1u, 100u)]
		[InlineData(25u, 1u)]
		public void NoContactPastTheHourOrSessionCap(uint hourMax, uint sessionMax)
		{
			Game.Network.Settings.Session.AdContactHourMax = hourMax;
			Game.Network.Settings.Session.AdContactSessionMax = sessionMax;
			Game.Network.Settings.Session.CoolOffPeriod = 1;
			AdSpaceGUI adSpace = ShowVideo();
			Assert.True(Game.RunUntil(() => AdManager.AdContactCountSession == 1));

			Game.Run(6);

			Assert.Equal(1, AdManager.AdContactCountSession);
			Assert.False(adSpace.IsTrackable());
		}

		[Fact]
		public void ContactRefusedAsNotSavedIsResentThenDropped()
		{
			Game.Network.Settings.TrackingErrorCode = 12;
			int trackingRequests = Game.Network.TrackingRequests;
			ShowVideo();

			// Code 12 is a resend code, so the count is the first send plus one resend per
			// attempt, after which the contact is dropped and not counted.
			Assert.True(Game.RunUntil(() => Game.Network.TrackingRequests == trackingRequests + 1 + Config.maxSendingAttempts));
			Game.Run(2);

			Assert.Equal(trackingRequests + 1 + Config.maxSendingAttempts, Game.Network.TrackingRequests);
			Assert.Equal(0, AdManager.AdContactCountSession);
		}

		[Fact]
		public void ContactAnsweredWithInvalidSessionLogsInAgain()
		{
			// Code 4 asks for a new session, which shows as exactly one new login.
			Game.Network.Settings.TrackingErrorCode = 4;
			ShowVideo();
			int logins = Game.Network.Logins;

			Assert.True(Game.RunUntil(() => Game.Network.Logins == logins + 1));
			Assert.Equal(0, AdManager.AdContactCountSession);
		}

		[Fact]
		public void ContactPastTheCampaignLimitsRequestsNewContent()
		{
			// Code 19 asks for new content, which shows as exactly one content request.
			Game.Network.Settings.TrackingErrorCode = 19;
			ShowVideo();
			int contentRequests = Game.Network.ContentRequests;

			Assert.True(Game.RunUntil(() => Game.Network.ContentRequests == contentRequests + 1));
			Assert.Equal(0, AdManager.AdContactCountSession);
		}
	}
}
