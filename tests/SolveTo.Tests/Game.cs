using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using SolveTo.Utils;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SolveTo.Tests
{
	/// <summary>
	/// Runs the SDK as a game does: scenes built from the components, the engine stand-in's frame
	/// loop, and the ad network stand-in on a free loopback port, reached through the proxy setting.
	/// </summary>
	internal static class Game
	{
		internal static readonly AdServer.AdNetwork Network = StartNetwork();

		private static string SettingsPath
		{
			get { return Path.Combine(AppContext.BaseDirectory, "settings.json"); }
		}

		private static AdServer.AdNetwork StartNetwork()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			AdServer.AdNetwork network = new AdServer.AdNetwork(SettingsPath);
			network.Start(port);
			HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);
			return network;
		}

		internal static byte[] Creative(string file)
		{
			return File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "creatives", file));
		}

		/// <summary>
		/// Destroys the scene and sets the SDK's statics back as a new start of the player finds them.
		/// </summary>
		internal static void Reset()
		{
			FrameLoop.Reset();
			Network.Settings = new AdServer.AdNetwork(SettingsPath).Settings;
			Network.ClientErrors.Clear();
			lock (Network.Contacts)
				Network.Contacts.Clear();

			AdManager.valid = false;
			AdManager.externalStart = false;
			AdManager.sessionId = null;
			AdManager.stateMachine = new StateMachine();
			AdManager.loginState = new AdManagerLoginState("AdManagerLoginState");
			AdManager.updateState = new AdManagerUpdateState("AdManagerUpdateState");
			AdManager.adContentSendQueue = new SendQueue<AdContentResponse>(1.0F);
			AdManager.trackingSendQueue = new SendQueue<TrackingResponse>(0.0F);
			AdManager.adSpaces.Clear();
			AdManager.adContactCountHour = 0;
			AdManager.adContactCountSession = 0;
			AdManager.currentHour = 0;
			AdManager.inputTimeSpan = 0;
			AdManager.sessionTimestamp = 0;
			AdManager.debugView = AdManager.DebugView.AD_SPACE_PERFORMANCE;
			AdManager.scrollPosition = Vector2.zero;
			AdManager.ClearLoginDoneCallbacks();
			AdManager.ClickCallback = null;
			PlatformHelper.platformHelper = null;
			SetStatic(typeof(PlatformHelper), "internalPlatform", PlatformHelper.Platform.Unknown);
			ClearStaticList(typeof(AdContentManager), "adContentList");
			ClearStaticList(typeof(DownloadManager), "downloads");

			Application.platform = RuntimePlatform.WindowsPlayer;
			Application.openedUrls.Clear();
			Application.evaluatedScripts.Clear();
			Security.prefetched.Clear();
			Screen.width = 1024;
			Screen.height = 768;
		}

		private static void SetStatic(Type type, string field, object value)
		{
			type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
		}

		private static void ClearStaticList(Type type, string field)
		{
			((System.Collections.IList)type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
		}

		/// <summary>The object that starts the SDK.</summary>
		internal static AdManagerComponent AddAdManager(bool debugging = false)
		{
			AdManagerComponent adManager = new GameObject("AdManager").AddComponent<AdManagerComponent>();
			adManager.debugging = debugging;
			adManager.verbose = AdManager.VerboseMode.VERBOSE_LEVEL_3;
			return adManager;
		}

		/// <summary>Plays the page's answer to the browser query of a web player, sent to the ad manager's object.</summary>
		internal static void AnswerBrowserQuery(AdManagerComponent adManager)
		{
			FrameLoop.Send(adManager.gameObject, "SetPageAddress", "http://games.example/play");
			FrameLoop.Send(adManager.gameObject, "SetUserAgent", "MyBrowser/1.0");
		}

		/// <summary>A GUI ad space for the Windows player at a place on screen (0 to 1 from the bottom left).</summary>
		internal static AdSpaceGUIComponent AddAdSpace(string name, int adSpaceId, float x = 0.1f, float y = 0.1f)
		{
			GameObject gameObject = new GameObject(name);
			gameObject.transform.position = new Vector3(x, y, 0);
			AdSpaceGUIComponent adSpace = gameObject.AddComponent<AdSpaceGUIComponent>();
			adSpace.adSpaceIDWindows = adSpaceId;
			return adSpace;
		}

		/// <summary>The SDK's ad space behind a component.</summary>
		internal static AdSpaceGUI AdSpaceOf(AdSpaceGUIComponent component)
		{
			return (AdSpaceGUI)component.GetAdSpace;
		}

		/// <summary>Whether the ad space shows its ad and is measuring it.</summary>
		internal static bool ShowsAd(AdSpaceGUIComponent component)
		{
			AdSpaceGUI adSpace = AdSpaceOf(component);
			return adSpace.HasAdContent() && adSpace.stateMachine.GetCurrentState() == adSpace.trackingState;
		}

		/// <summary>
		/// Runs frames of 0.05 s until the condition holds; false after 30 s of real time. Each
		/// frame waits for the network's answers, so a request is answered before the next frame.
		/// </summary>
		internal static bool RunUntil(Func<bool> condition)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.Elapsed < TimeSpan.FromSeconds(30))
			{
				FrameLoop.Frame(0.05f);
				if (condition())
					return true;
				AwaitAnswers();
			}
			return false;
		}

		/// <summary>Runs frames of 0.05 s for the simulated seconds given, each waiting for the network's answers.</summary>
		internal static void Run(float seconds)
		{
			for (float end = Time.time + seconds; Time.time < end; )
			{
				FrameLoop.Frame(0.05f);
				AwaitAnswers();
			}
		}

		/// <summary>Waits, 10 s of real time at most, until every request made so far is answered.</summary>
		private static void AwaitAnswers()
		{
			SpinWait.SpinUntil(() => WWW.InFlight == 0, TimeSpan.FromSeconds(10));
		}
	}
}
