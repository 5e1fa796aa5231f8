/*
 * Drives the ad manager and ad spaces frame by frame against a simulated ad network to check
 * login, session pings, content requests, downloads and decoding of creatives, error reports,
 * drawing and the SDK version. Each test sets the network's settings first, adds the components,
 * then runs frames until a condition holds, counting requests on the network before and after so
 * only the test's own traffic is compared.
 */
using System.IO;
using System.Text;
using SolveTo.Utils;
using UnityEngine;
using Xunit;

namespace SolveTo.Tests
{
	/// <summary>Jobs 1 to 5 and 13, from the components through the frame loop and the ad network stand-in.</summary>
	public class StartTests : SdkTest
	{
		[Fact]
		public void StartLogsInAndAppliesTheServersSettings()
		{
			// Odd values are set so the asserts below can tell the server's settings from
			// defaults.
			Game.Network.Settings.Session.AdUpdateInterval = 12;
			Game.Network.Settings.Session.CoolOffPeriod = 7;
			int userMatchings = Game.Network.UserMatchings;
			bool? loginDone = null;
			// The callback is added before the manager exists, so it must survive until the login
			// finishes.
			AdManager.AddLoginDoneCallback(success => loginDone = success);
			Game.AddAdManager();
			AdSpaceGUIComponent adSpace = Game.AddAdSpace("Banner", 1001);

			Assert.True(Game.RunUntil(() => AdManager.IsLogin()));

			Assert.True(loginDone);
			Assert.NotNull(AdManager.GetSessionId());
			Assert.Equal(7f, Config.coolOffPeriod);
			Assert.Equal(12f, Game.AdSpaceOf(adSpace).AdUpdateInterval);
			// A login also makes exactly one user matching request.
			Assert.Equal(userMatchings + 1, Game.Network.UserMatchings);
		}

		[Fact]
		public void LoginAnsweredWithAnErrorCodeLeavesNoSession()
		{
			Game.Network.Settings.LoginErrorCode = 3;
			bool? loginDone = null;
			AdManager.AddLoginDoneCallback(success => loginDone = success);
			Game.AddAdManager();

			Assert.True(Game.RunUntil(() => loginDone != null));
			// The extra frame makes sure the failed login is not followed by a late session.
			Game.Run(1);

			Assert.False(loginDone);
			Assert.Null(AdManager.GetSessionId());
			Assert.False(AdManager.IsLogin());
		}

		[Fact]
		public void PingGoesOutAnIntervalAfterTheLastExchange()
		{
			Game.Network.Settings.Session.SessionPingInterval = 20;
			Game.Network.Settings.Session.AdUpdateInterval = 1000;
			int pings = Game.Network.Pings;
			Game.AddAdManager();
			AdSpaceGUIComponent first = Game.AddAdSpace("First", 1001);
			// Waiting for a first ping fixes a known point from which the 20 second interval is
			// counted.
			Assert.True(Game.RunUntil(() => Game.ShowsAd(first) && Game.Network.Pings > pings));
			pings = Game.Network.Pings;

			AdSpaceGUIComponent second = Game.AddAdSpace("Second", 1003, 0.5f);
			Assert.True(Game.RunUntil(() => Game.ShowsAd(second)));
			Game.Run(1);
			// The second space's content exchange within the interval brings no extra ping.
			Assert.Equal(pings, Game.Network.Pings);

			// Running past one 20 second interval adds exactly one ping and the session stays
			// logged in.
			Game.Run(21);
			Assert.Equal(pings + 1, Game.Network.Pings);
			Assert.True(AdManager.IsLogin());
		}

		[Fact]
		public void PingAnsweredWithInvalidSessionLogsInAgain()
		{
			Game.Network.Settings.Session.SessionPingInterval = 2;
			Game.AddAdManager();
			Assert.True(Game.RunUntil(() => AdManager.IsLogin()));
			string session = AdManager.GetSessionId();
			int logins = Game.Network.Logins;

			// The next ping is then answered as an invalid session, which must lead to exactly one
			// new login with a new id.
			Game.Network.ForgetSessions();

			Assert.True(Game.RunUntil(() => AdManager.IsLogin() && AdManager.GetSessionId() != session));
			Assert.Equal(logins + 1, Game.Network.Logins);
		}

		[Fact]
		public void FailedPingIsSentAgainOnlyAnIntervalLater()
		{
			Game.Network.Settings.Session.SessionPingInterval = 60;
			Game.AddAdManager();
			Assert.True(Game.RunUntil(() => AdManager.IsLogin()));
			// The target is the current count plus one ping per sending attempt, all of them
			// failing.
			int pings = Game.Network.Pings + Config.maxSendingAttempts;
			Game.Network.Settings.PingFails = true;

			// After the attempts run out the manager is back in its UPDATE state, and within 30
			// seconds of a 60 second interval it sends no ping.
			Assert.True(Game.RunUntil(() => Game.Network.Pings == pings && AdManager.updateState.State == AdManagerUpdateState.UpdateState.UPDATE));
			Game.Run(30);
			Assert.Equal(pings, Game.Network.Pings);

			Game.Network.Settings.PingFails = false;
			Assert.True(Game.RunUntil(() => Game.Network.Pings > pings));
		}

		[Fact]
		public void AdSpacesRequestTheirAdsInOneBatchMatchedByInstance()
		{
			Game.AddAdManager();
			AdSpaceGUIComponent png = Game.AddAdSpace("Png", 1001);
			AdSpaceGUIComponent gif = Game.AddAdSpace("Gif", 1002, 0.5f);
			Assert.True(Game.RunUntil(() => AdManager.IsLogin()));
			int contentRequests = Game.Network.ContentRequests;

			Assert.True(Game.RunUntil(() => Game.ShowsAd(png) && Game.ShowsAd(gif)));

			// Both spaces got their content from a single request, and each space got the creative
			// of its own instance.
			Assert.Equal(contentRequests + 1, Game.Network.ContentRequests);
			Assert.EndsWith("/creatives/indexed_320x50.png", Game.AdSpaceOf(png).DownloadUrl);
			Assert.EndsWith("/creatives/animated_320x50.gif", Game.AdSpaceOf(gif).DownloadUrl);
		}

		[Fact]
		public void AdSpaceWithoutCampaignGetsNoContentOrADummyWhenTrackingNoneContacts()
		{
			Game.AddAdManager();
			AdSpaceGUIComponent noneComponent = Game.AddAdSpace("None", 1009);
			FrameLoop.Frame(0.05f);
			AdSpaceGUI none = Game.AdSpaceOf(noneComponent);
			// Without a campaign the space ends in NO_CONTENT and keeps no content.
			Assert.True(Game.RunUntil(() => none.requestContentState.State == AdSpaceRequestContentState.RequestState.NO_CONTENT));
			Game.Run(2);
			Assert.Null(none.AdContent);

			Game.Reset();
			// With TrackNoneContacts the same space gets dummy content and goes on to tracking,
			// while HasAdContent still says it has none.
			Game.Network.Settings.Session.TrackNoneContacts = true;
			Game.AddAdManager();
			AdSpaceGUIComponent dummyComponent = Game.AddAdSpace("Dummy", 1009);
			FrameLoop.Frame(0.05f);
			AdSpaceGUI dummy = Game.AdSpaceOf(dummyComponent);

			Assert.True(Game.RunUntil(() => dummy.stateMachine.GetCurrentState() == dummy.trackingState));
			Assert.True(dummy.AdContent.IsDummy);
			Assert.False(dummy.HasAdContent());
		}

		[Fact]
		public void AnimatedGifIsDownloadedDecodedAndAdvancesWhileVisible()
		{
			bool? initDone = null;
			int deliveries = Game.Network.Deliveries;
			Game.AddAdManager();
			AdSpaceGUIComponent gif = Game.AddAdSpace("Gif", 1002);
			FrameLoop.Frame(0.05f);
			gif.GetAdSpace.InitDoneCallback = success => initDone = success;
			Assert.True(Game.RunUntil(() => Game.ShowsAd(gif)));
			Texture2D texture = (Texture2D)Game.AdSpaceOf(gif).AdContent.texture;
			// Row 25, column 100 of a texture whose rows are 512 pixels wide, inside the 320 by 50
			// creative.
			Color first = texture.GetPixels()[25 * 512 + 100];

			// The watched pixel changing shows that later GIF frames are drawn.
			Assert.True(Game.RunUntil(() => !texture.GetPixels()[25 * 512 + 100].Equals(first)));

			Assert.True(initDone);
			Assert.Equal(deliveries + 1, Game.Network.Deliveries);
		}

		[Fact]
		public void OggVideoContentIsSavedToATempFile()
		{
			Game.AddAdManager();
			AdSpaceGUIComponent video = Game.AddAdSpace("Video", 1005);

			Assert.True(Game.RunUntil(() => Game.ShowsAd(video)));

			AdContent content = Game.AdSpaceOf(video).AdContent;
			Assert.Equal(AdContent.AdContentType.OGG, content.type);
			// The saved file's length equals the creative's bytes, so the whole video was written.
			Assert.Equal(Game.Creative("video_320x50.ogg").Length, content.FileStream.Length);
		}

		/// <summary>
		/// Both broken creatives end in ERROR, fail the init callback and are reported as client
		/// errors with error code 26 and their own message.
		/// </summary>
		[Theory]
		[InlineData(1006, "Wrong dimensions")]
		[InlineData(1007, "No decoder")]
		public void UnusableCreativeEndsInErrorAndIsReported(int adSpaceId, string report)
		{
			bool? initDone = null;
			Game.AddAdManager();
			AdSpaceGUIComponent adSpace = Game.AddAdSpace("Broken", adSpaceId);
			FrameLoop.Frame(0.05f);
			adSpace.GetAdSpace.InitDoneCallback = success => initDone = success;

			Assert.True(Game.RunUntil(() => initDone != null));

			Assert.False(initDone);
			Assert.Equal(AdContent.AdContentState.ERROR, Game.AdSpaceOf(adSpace).AdContent.State);
			Assert.True(Game.RunUntil(() => Game.Network.ClientErrors.Count > 0));
			Assert.Contains(report, Game.Network.ClientErrors[0]);
			Assert.Contains("\"errorCode\":26", Game.Network.ClientErrors[0]);
		}

		[Fact]
		public void CreativeThatFailsToDownloadIsRetriedThenAnError()
		{
			bool? initDone = null;
			int downloads = Game.Network.CreativeDownloads;
			Game.AddAdManager();
			AdSpaceGUIComponent adSpace = Game.AddAdSpace("Missing", 1008);
			FrameLoop.Frame(0.05f);
			adSpace.GetAdSpace.InitDoneCallback = success => initDone = success;

			Assert.True(Game.RunUntil(() => initDone != null));

			Assert.False(initDone);
			Assert.Equal(AdContent.AdContentState.ERROR, Game.AdSpaceOf(adSpace).AdContent.State);
			// The expected count is the square of maxSendingAttempts; with 3 attempts that would
			// be 9 downloads.
			Assert.Equal(downloads + Config.maxSendingAttempts * Config.maxSendingAttempts, Game.Network.CreativeDownloads);
		}

		[Fact]
		public void OggContentThatFailsToDownloadLeavesNoFile()
		{
			Game.Network.Settings.Campaigns.Find(c => c.AdSpaceId == 1005).File = "missing_320x50.ogg";
			Game.AddAdManager();
			AdSpaceGUIComponent video = Game.AddAdSpace("Video", 1005);
			FrameLoop.Frame(0.05f);

			Assert.True(Game.RunUntil(() => Game.AdSpaceOf(video).AdContent?.State == AdContent.AdContentState.ERROR));
			// A failed download must leave no partial file in the temp path.
			Assert.False(File.Exists(Utility.GetTempPath() + "missing_320x50.ogg"));
		}

		[Fact]
		public void OnGUIDrawsTheDefaultTextureThenTheAdAtTheComponentsPlace()
		{
			Game.AddAdManager();
			AdSpaceGUIComponent adSpace = Game.AddAdSpace("Banner", 1001, 0.25f, 0.5f);
			adSpace.defaultTexture = new Texture2D(320, 50);
			adSpace.pixelInset = new Vector2(10, 20);

			FrameLoop.Frame(0.05f);
			// Before an ad arrives the default texture is the only texture drawn.
			Assert.Same(adSpace.defaultTexture, Assert.Single(GUI.textures).texture);
			Assert.True(Game.RunUntil(() => Game.ShowsAd(adSpace)));
			FrameLoop.Frame(0.05f);

			var drawn = Assert.Single(GUI.textures);
			Assert.Same(Game.AdSpaceOf(adSpace).AdContent.texture, drawn.texture);
			// x is 0.25 of 1024 plus the inset 10, which is 266; y is 0.5 of 768 minus the inset
			// 20 and the height 50, which is 314.
			Assert.Equal(new UnityEngine.Rect(0.25f * 1024 + 10, 0.5f * 768 - 20 - 50, 320, 50), drawn.position);
			// Only the 320 by 50 creative part of a 512 by 64 texture is sampled.
			Assert.Equal(new UnityEngine.Rect(0, 0, 320f / 512, 50f / 64), drawn.texCoords);
		}

		[Fact]
		public void SdkVersionIsKnownAndReadFromTheServer()
		{
			Game.Network.Settings.SdkVersion.Major = 1;
			Game.Network.Settings.SdkVersion.Revision = 7;

			WWW www = Utility.GetSdkVersionFromServer();
			Assert.True(Game.RunUntil(() => www.isDone));
			SdkVersion version = LitJson.JsonMapper.ToObject<SdkVersion>(Encoding.UTF8.GetString(www.bytes));

			// The SDK's own version is fixed, while the server's version is read separately.
			Assert.Equal("0.9.1", Utility.GetSdkVersion());
			// Minor is not set in this test, so its 9 comes from the network settings as they
			// stand.
			Assert.Equal(new[] { 1, 9, 7 }, new[] { version.major, version.minor, version.revision });
		}
	}
}
