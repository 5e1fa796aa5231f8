/*
 * Checks the web player glue: the scripts handed to the page at start, the login waiting for the
 * page's answer, interstitials handed to the page, and socket policy prefetch. Each test starts
 * from the constructor, which sets up a web player and runs one frame with a manager named Ads.
 */
using System.Net;
using SolveTo.Utils;
using UnityEngine;
using Xunit;
using P = SolveTo.Utils.PlatformHelper.Platform;
using Prefetch = SolveTo.Utils.PrefetchSocketPolicy.PrefetchState;

namespace SolveTo.Tests
{
	/// <summary>Job 12: the web player glue, against the stand-in's ExternalEval and Security.</summary>
	public class WebPlayerTests : SdkTest
	{
		/// <summary>
		/// Named Ads because the page scripts send their answers to that object name.
		/// </summary>
		private readonly AdManagerComponent adManager;

		public WebPlayerTests()
		{
			Application.platform = RuntimePlatform.WindowsWebPlayer;
			Application.srcValue = "game.unity3d";
			adManager = Game.AddAdManager();
			adManager.gameObject.name = "Ads";
			// The source value is only needed during this first frame, where the page scripts are
			// built from it.
			FrameLoop.Frame(0.05f);
			Application.srcValue = "";
		}

		[Fact]
		public void StartHandsThePageTheWebHelperAndLogsInWithThePagesAnswer()
		{
			Assert.Equal(P.WebPlayer, PlatformHelper.GetInternalPlatform());
			Assert.Equal(2, Application.evaluatedScripts.Count);
			string init = Application.evaluatedScripts[0];
			Assert.Contains("s.src = '" + Config.jsWebHelperUrl + "'", init);
			// The init script builds the web helper with the source value twice.
			Assert.Equal(2, Count(init, "new GAT_WebHelper('game.unity3d')"));
			string query = Application.evaluatedScripts[1];
			// The query script sends the page address and user agent back to Ads, each twice.
			Assert.Equal(2, Count(query, "SendMessage('Ads', 'SetPageAddress', newURL)"));
			Assert.Equal(2, Count(query, "SendMessage('Ads', 'SetUserAgent', userAgent)"));

			int logins = Game.Network.Logins;
			Game.Run(2);
			Assert.Equal(AdManagerLoginState.LoginState.READY, AdManager.loginState.State);
			// Without the page's answer the login stays READY and sends nothing.
			Assert.Equal(logins, Game.Network.Logins);

			Game.AnswerBrowserQuery(adManager);
			Assert.True(Game.RunUntil(() => AdManager.IsLogin()));
			Assert.Equal("http://games.example/play", Game.Network.LastLogin["hostUrl"]);
			// The login then carries the page's address and user agent as answered.
			Assert.Equal("MyBrowser/1.0", Game.Network.LastLogin["ua"]);
		}

		[Fact]
		public void InterstitialIsHandedToThePageOnlyInTheWebPlayer()
		{
			Application.evaluatedScripts.Clear();
			AdSpace.Interstitial(1004);
			Application.platform = RuntimePlatform.WindowsPlayer;
			AdSpace.Interstitial(1004);

			// Only the call made in the web player becomes a script; the one under WindowsPlayer
			// adds nothing.
			Assert.Equal("gatWebHelper.interstitial(null, 1004, 'Ads')", Assert.Single(Application.evaluatedScripts));
		}

		[Fact]
		public void PrefetchAsksForTheHostsPolicyOnceAndOnlyInTheWebPlayer()
		{
			Assert.Equal(Prefetch.PREFETCH_TRUE, PrefetchSocketPolicy.ExecutePrefetch("http://127.0.0.1/a", 1));
			Assert.Equal(Prefetch.PREFETCH_TRUE, PrefetchSocketPolicy.ExecutePrefetch("http://127.0.0.1/b", 1));
			Application.platform = RuntimePlatform.WindowsPlayer;
			Assert.Equal(Prefetch.PREFETCH_TRUE, PrefetchSocketPolicy.ExecutePrefetch("http://localhost/", 1));

			// Two prefetches for one host ask once, and outside the web player nothing is asked
			// though the result is still PREFETCH_TRUE.
			string ask = Assert.Single(Security.prefetched);
			int colon = ask.LastIndexOf(':');
			Assert.True(IPAddress.IsLoopback(IPAddress.Parse(ask.Substring(0, colon))));
			// The asked address is a loopback IP followed by the configured policy port.
			Assert.Equal(":" + Config.socketPolicyServerPort, ask.Substring(colon));
		}

		[Fact]
		public void PrefetchWithoutAPolicyFailsAfterTheAttempts()
		{
			Security.policyServed = false;
			Prefetch state = PrefetchSocketPolicy.ExecutePrefetch("http://localhost/", 2);
			Security.policyServed = true;

			Assert.Equal(Prefetch.PREFETCH_FALSE, state);
			// With 2 attempts there are 3 asks, the first and one per attempt, before the result
			// is PREFETCH_FALSE.
			Assert.Equal(3, Security.prefetched.Count);
		}

		private static int Count(string script, string part)
		{
			// Splitting on the part gives one piece more than the number of times it occurs.
			return script.Split(part).Length - 1;
		}
	}
}
