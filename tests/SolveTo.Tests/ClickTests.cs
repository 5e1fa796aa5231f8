using UnityEngine;
using Xunit;

namespace SolveTo.Tests
{
	/// <summary>Job 7: a left click inside a clickable ad opens its landing page.</summary>
	public class ClickTests : SdkTest
	{
		private static AdSpaceGUIComponent ShowClickAd()
		{
			AdManagerComponent adManager = Game.AddAdManager();
			AdSpaceGUIComponent adSpace = Game.AddAdSpace("Banner", 1010, 0.25f, 0.5f);
			// The web ID is set as well, so the web player test is served the same ad space 1010.
			adSpace.adSpaceIDWeb = 1010;
			FrameLoop.Frame(0.05f);
			if (Application.isWebPlayer)
				Game.AnswerBrowserQuery(adManager);
			Assert.True(Game.RunUntil(() => Game.ShowsAd(adSpace)));
			// This extra second of tracking is what gives the click a viewtime above zero.
			Game.Run(1);
			return adSpace;
		}

		private static Vector3 Inside(AdSpaceGUIComponent adSpace)
		{
			UnityEngine.Rect rect = Game.AdSpaceOf(adSpace).GetScreenRect();
			return new Vector3(rect.x + 10, rect.y + 10, 0);
		}

		[Fact]
		public void ClickInsideOpensTheLandingPageCountsAndRequestsANewAd()
		{
			AdSpaceComponent clicked = null;
			AdManager.ClickCallback = component => clicked = component;
			AdSpaceGUIComponent adSpace = ShowClickAd();
			int contentRequests = Game.Network.ContentRequests;

			Input.ClickMouse(0, Inside(adSpace));
			FrameLoop.Frame(0.05f);

			string url = Assert.Single(Application.openedUrls);
			Assert.Matches(@"/click/10\?viewtime=[0-9.]+&exposures=1$", url);
			// Takes the text between "viewtime=" and the next '&' and requires that it is not "0".
			Assert.NotEqual("0", url.Substring(url.IndexOf("viewtime=") + 9).Split('&')[0]);
			Assert.Same(adSpace, clicked);
			Assert.Equal(1, AdManager.AdContactCountSession);
			Assert.Equal(1, Game.AdSpaceOf(adSpace).AdContactCounter);
			Assert.True(Game.RunUntil(() => Game.Network.ContentRequests == contentRequests + 1));
		}

		[Fact]
		public void ClickOutsideTheAdDoesNothing()
		{
			AdSpaceGUIComponent adSpace = ShowClickAd();

			// Going 20 pixels back from a point 10 pixels inside puts the click 10 pixels beyond
			// both the x and the y edge.
			Input.ClickMouse(0, Inside(adSpace) - new Vector3(20, 20, 0));
			FrameLoop.Frame(0.05f);

			Assert.Empty(Application.openedUrls);
			Assert.Equal(0, AdManager.AdContactCountSession);
		}

		[Fact]
		public void ClickInAWebPlayerRedirectsThroughThePage()
		{
			Application.platform = RuntimePlatform.WindowsWebPlayer;
			AdSpaceGUIComponent adSpace = ShowClickAd();

			Input.ClickMouse(0, Inside(adSpace));
			FrameLoop.Frame(0.05f);

			Assert.Empty(Application.openedUrls);
			string script = Assert.Single(Application.evaluatedScripts, s => s.StartsWith("gatWebHelper.redirect("));
			Assert.Contains("\"adSpaceGameObjectName\":\"/Banner\"", script);
			Assert.Matches("\"landingPageUrl\":\"[^\"]*/click/10\\?viewtime=[0-9.]+&exposures=1\"", script);
			Assert.Contains("\"bannerWidth\":320", script);
		}
	}
}
