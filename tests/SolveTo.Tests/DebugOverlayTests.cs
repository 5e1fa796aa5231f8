using UnityEngine;
using Xunit;

namespace SolveTo.Tests
{
	/// <summary>Job 9: the AdManager's debug window and the ad outlines drawn by AdSpaceDebug.</summary>
	public class DebugOverlayTests : SdkTest
	{
		private static AdSpaceGUIComponent ShowWithDebugging()
		{
			Game.AddAdManager(true);
			new GameObject("Camera").AddComponent<AdSpaceDebug>();
			AdSpaceGUIComponent adSpace = Game.AddAdSpace("Banner", 1001, 0.25f, 0.5f);
			Assert.True(Game.RunUntil(() => Game.ShowsAd(adSpace)));
			return adSpace;
		}

		[Fact]
		public void F1CyclesTheWindowThroughAdSpaceAdContentAndGlobalPerformance()
		{
			ShowWithDebugging();
			string[] expected =
			{
				"AdSpace Performance", "Name: Banner\n",
				"AdContent Performance", "Name: indexed_320x50.png\n",
				"Globale Advertising Performance", "AdContacts Current Hour: 0\n",
				"AdSpace Performance", "Name: Banner\n"
			};

			// Each pass runs one frame to draw, checks the title and the body's start, presses F1,
			// and runs one frame to take the key. The fourth pass expects the first view again.
			for (int view = 0; view < 4; view++)
			{
				FrameLoop.Frame(0.05f);
				Assert.Equal(expected[2 * view], GUI.labels[0]);
				Assert.StartsWith(expected[2 * view + 1], GUI.labels[1]);
				Input.PressKey(KeyCode.F1);
				FrameLoop.Frame(0.05f);
			}
		}

		[Fact]
		public void PageDownAndPageUpScrollOnlyALongView()
		{
			ShowWithDebugging();
			Input.HoldKey(KeyCode.PageDown, true);
			Game.Run(1);
			Assert.Equal(0f, AdManager.scrollPosition.y);

			// At 768 pixels the window's text fits and PageDown leaves the scroll at 0. At 300 it
			// no longer fits, so holding the key scrolls.
			Screen.height = 300;
			Game.Run(1);
			float scrolled = AdManager.scrollPosition.y;
			Assert.True(scrolled > 0);
			Input.HoldKey(KeyCode.PageDown, false);
			Input.HoldKey(KeyCode.PageUp, true);
			FrameLoop.Frame(0.05f);
			Input.HoldKey(KeyCode.PageUp, false);

			// One frame with PageUp held is expected to scroll back by 5.
			Assert.Equal(scrolled - 5, AdManager.scrollPosition.y);
		}

		[Fact]
		public void OutlineIsGreenWhileTrackableAndRedWhenNot()
		{
			AdSpaceGUIComponent adSpace = ShowWithDebugging();
			FrameLoop.Frame(0.05f);
			var outline = Assert.Single(GL.lines);
			Assert.Equal(Color.green, outline.color);
			Assert.Equal(8, outline.vertices.Count);
			// The outline is 8 vertices, two per edge. Its corners are (256, 384) and (256+320,
			// 384+50).
			Assert.Contains(new Vector3(0.25f * 1024, 0.5f * 768, 0), outline.vertices);
			Assert.Contains(new Vector3(0.25f * 1024 + 320, 0.5f * 768 + 50, 0), outline.vertices);

			// Shifting x by -(256+160) moves the ad's left edge to -160, half of its 320 pixels
			// off screen. Its right edge is then at 160, and the outline turns red.
			Game.AdSpaceOf(adSpace).PixelInset = new Vector2(-0.25f * 1024 - 160, 0);
			FrameLoop.Frame(0.05f);

			outline = Assert.Single(GL.lines);
			Assert.Equal(Color.red, outline.color);
			Assert.Contains(new Vector3(160, 0.5f * 768 + 50, 0), outline.vertices);
		}
	}
}
