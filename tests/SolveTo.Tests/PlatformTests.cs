/*
 * Runs Awake once per runtime platform to check which internal platform, ad space id and platform
 * helper it picks, then checks the AdFormat helpers for video and banner ranges, dimensions and
 * per-platform validity. Each case resets the scene so the platform choice of one case cannot leak
 * into the next.
 */
using SolveTo.Utils;
using UnityEngine;
using Xunit;
using P = SolveTo.Utils.PlatformHelper.Platform;

namespace SolveTo.Tests
{
	/// <summary>Job 11: the platform mapping, the per-platform ad space id and helper, the AdFormat helpers.</summary>
	public class PlatformTests : SdkTest
	{
		[Fact]
		public void AwakeMapsThePlatformAndPicksTheAdSpaceIdAndHelper()
		{
			// Each case is the runtime platform, the facebook flag, the internal platform expected
			// and the ad space id expected.
			var cases = new (RuntimePlatform, bool, P, int)[]
			{
				(RuntimePlatform.WindowsPlayer, false, P.WindowsPlayer, 1),
				(RuntimePlatform.OSXPlayer, false, P.OSXPlayer, 2),
				(RuntimePlatform.OSXWebPlayer, false, P.WebPlayer, 3),
				(RuntimePlatform.WindowsWebPlayer, false, P.WebPlayer, 3),
				(RuntimePlatform.OSXWebPlayer, true, P.Facebook, 4),
				(RuntimePlatform.WindowsWebPlayer, true, P.Facebook, 4),
				(RuntimePlatform.IPhonePlayer, false, P.IPhonePlayer, 0),
				(RuntimePlatform.Android, false, P.Android, 0),
				(RuntimePlatform.BlackBerryPlayer, false, P.BlackBerry, 0),
				(RuntimePlatform.MetroPlayerX86, false, P.WindowsStore8, 0),
				(RuntimePlatform.MetroPlayerX64, false, P.WindowsStore8, 0),
				(RuntimePlatform.MetroPlayerARM, false, P.WindowsStore8, 0),
			};
			foreach (var (platform, facebook, expected, adSpaceId) in cases)
			{
				Game.Reset();
				Application.platform = platform;
				AdManagerComponent adManager = Game.AddAdManager();
				adManager.facebook = facebook;
				// Awake alone picks the platform; off the device the iOS download client of a login cannot be made.
				adManager.enabled = false;
				AdSpaceGUIComponent adSpace = Game.AddAdSpace("Banner", 1);
				// The default id is 1 and each per-platform id differs, so the id read back shows
				// which field was picked; platforms with 0 expected take none of them.
				adSpace.adSpaceIDMac = 2;
				adSpace.adSpaceIDWeb = 3;
				adSpace.adSpaceIDFacebook = 4;

				FrameLoop.Frame(0.05f);

				Assert.Equal(expected, PlatformHelper.GetInternalPlatform());
				Assert.Equal(adSpaceId, adSpace.AdSpaceID);
				PlatformHelper helper = PlatformHelper.GetPlatformHelper();
				// iPhone gets iOSHelper, any web player WebPlayerHelper, and every other platform
				// the base PlatformHelper.
				Assert.Equal(platform == RuntimePlatform.IPhonePlayer ? typeof(iOSHelper)
					: Application.isWebPlayer ? typeof(WebPlayerHelper) : typeof(PlatformHelper), helper.GetType());
				if (helper is iOSHelper)
				{
					// Off the device the iOS helper answers with empty values rather than failing.
					Assert.Equal("", helper.GetUserAgent());
					Assert.Equal("", helper.GetNetworkOperator());
					Assert.Empty(helper.GetDeviceID());
				}
			}
		}

		[Fact]
		public void AdFormatHelpers()
		{
			// 100 and 106 are the ends of the video range, so 99 and 107 just outside it are not
			// video.
			Assert.True(((AdFormat)100).IsVideo() && ((AdFormat)106).IsVideo());
			Assert.False(((AdFormat)99).IsVideo() || ((AdFormat)107).IsVideo());
			Assert.True(((AdFormat)1).IsBanner() && AdFormat.INTERSTITIAL.IsBanner());
			Assert.False(AdFormat.FORMAT_UNKNOWN.IsBanner() || ((AdFormat)11).IsBanner());

			// The interstitial takes the whole screen size, so the screen is set first.
			Screen.width = 800;
			Screen.height = 600;
			Assert.Equal(new Vector2(300, 250), AdFormat.BANNER_300x250.GetDimensions());
			Assert.Equal(new Vector2(320, 50), AdFormat.BANNER_320x50.GetDimensions());
			Assert.Equal(new Vector2(160, 600), AdFormat.BANNER_160x600.GetDimensions());
			Assert.Equal(new Vector2(728, 90), AdFormat.BANNER_728x90.GetDimensions());
			Assert.Equal(new Vector2(800, 600), AdFormat.INTERSTITIAL.GetDimensions());
			Assert.Equal(Vector2.zero, AdFormat.FORMAT_UNKNOWN.GetDimensions());

			foreach (RuntimePlatform platform in new[] { RuntimePlatform.WindowsPlayer, RuntimePlatform.Android, RuntimePlatform.IPhonePlayer })
			{
				Game.Reset();
				PlatformHelper.SetPlatform(platform, false);
				// BANNER_320x50 is valid on Android and iPhone but not on WindowsPlayer, the other
				// sized formats everywhere tested, and the unknown format nowhere.
				Assert.Equal(platform != RuntimePlatform.WindowsPlayer, AdFormat.BANNER_320x50.IsValidForPlatform());
				Assert.True(AdFormat.BANNER_300x250.IsValidForPlatform() && AdFormat.BANNER_160x600.IsValidForPlatform()
					&& AdFormat.BANNER_728x90.IsValidForPlatform() && AdFormat.INTERSTITIAL.IsValidForPlatform());
				Assert.False(AdFormat.FORMAT_UNKNOWN.IsValidForPlatform());
			}
		}
	}
}
