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
			Game.Network.Settings.Session.AdUpdateInterval = 12;
			Game.Network.Settings.Session.CoolOffPeriod = 7;
			int userMatchings = Game.Network.UserMatchings;
			bool? loginDone = null;
			AdManager.AddLoginDoneCallback(success => loginDone = success);
			Game.AddAdManager();
			AdSpaceGUIComponent adSpace = Game.AddAdSpace("Banner", 1001);

			Assert.True(Game.RunUntil(() => AdManager.IsLogin()));

			Assert.True(loginDone);
			Assert.NotNull(AdManager.GetSessionId());
			Assert.Equal(7f, Config.coolOffPeriod);
			Assert.Equal(12f, Game.AdSpaceOf(adSpace).AdUpdateInterval);
			Assert.Equal(userMatchings + 1, Game.Network.UserMatchings);
		}
	}
}
