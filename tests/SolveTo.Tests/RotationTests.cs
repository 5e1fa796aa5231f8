/*
 * Checks that an ad space asks for new content once the update interval of view has passed, and
 * that an ad space with Initialize off waits until Initialize or Restart is called by hand, each
 * followed by one content request and a true callback.
 */
using Xunit;

namespace SolveTo.Tests
{
	/// <summary>Job 8: ads rotate after the update interval of view; an ad space can wait to be started by hand.</summary>
	public class RotationTests : SdkTest
	{
		[Fact]
		public void AdSpaceGetsANewAdAfterTheUpdateIntervalOfView()
		{
			// With an interval of 3 seconds, 2 seconds of view must not yet bring a new request.
			Game.Network.Settings.Session.AdUpdateInterval = 3;
			Game.AddAdManager();
			AdSpaceGUIComponent adSpace = Game.AddAdSpace("Banner", 1010);
			Assert.True(Game.RunUntil(() => Game.ShowsAd(adSpace)));
			AdContent first = Game.AdSpaceOf(adSpace).AdContent;
			int contentRequests = Game.Network.ContentRequests;

			Game.Run(2);
			Assert.Equal(contentRequests, Game.Network.ContentRequests);

			// The new content must be a different object and cost exactly one more content
			// request.
			Assert.True(Game.RunUntil(() => Game.ShowsAd(adSpace) && Game.AdSpaceOf(adSpace).AdContent != null && !ReferenceEquals(first, Game.AdSpaceOf(adSpace).AdContent)));
			Assert.Equal(contentRequests + 1, Game.Network.ContentRequests);
		}

		[Fact]
		public void WithInitializeOffTheAdSpaceWaitsForInitialize()
		{
			bool? initDone = null;
			Game.AddAdManager();
			AdSpaceGUIComponent adSpace = Game.AddAdSpace("Banner", 1001);
			// Initialize is switched off before the first frame runs, so the space never starts on
			// its own.
			adSpace.Initialize = false;
			Assert.True(Game.RunUntil(() => AdManager.IsLogin()));
			int contentRequests = Game.Network.ContentRequests;

			Game.Run(3);
			Assert.Equal(contentRequests, Game.Network.ContentRequests);
			Assert.Null(Game.AdSpaceOf(adSpace).AdContent);

			// Calling Initialize by hand starts the request and reports success through the
			// callback.
			adSpace.GetAdSpace.Initialize(success => initDone = success);
			Assert.True(Game.RunUntil(() => initDone != null));
			Assert.True(initDone);
			Assert.True(Game.ShowsAd(adSpace) || Game.RunUntil(() => Game.ShowsAd(adSpace)));
		}

		[Fact]
		public void RestartRequestsANewAdAndCallsBack()
		{
			bool? initDone = null;
			Game.AddAdManager();
			AdSpaceGUIComponent adSpace = Game.AddAdSpace("Banner", 1010);
			Assert.True(Game.RunUntil(() => Game.ShowsAd(adSpace)));
			int contentRequests = Game.Network.ContentRequests;

			adSpace.GetAdSpace.Restart(success => initDone = success);

			Assert.True(Game.RunUntil(() => initDone != null));
			Assert.True(initDone);
			// Restart makes exactly one more content request even though an ad is already shown.
			Assert.Equal(contentRequests + 1, Game.Network.ContentRequests);
		}
	}
}
