/*
 * Checks that pausing, resuming and quitting reach the ad manager's proxy in order, that
 * destroying ad spaces unregisters them and frees shared content only with the last one, and that
 * disabling or hiding an ad space stops its tracking. The first test swaps a recording proxy into
 * AdManager's private static field after one frame, so the calls are seen and still passed on.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace SolveTo.Tests
{
	/// <summary>Job 10: pause and quit reach the proxy; destroying, disabling and hiding an ad space.</summary>
	public class LifecycleTests : SdkTest
	{
		/// <summary>Keeps the calls that reach the proxy and hands each on to the SDK's own proxy.</summary>
		private class RecordingProxy : IAdManagerProxy
		{
			/// <summary>
			/// Only the lifecycle calls are recorded; login and initialize calls are passed on
			/// unrecorded.
			/// </summary>
			internal readonly List<string> calls = new List<string>();
			internal IAdManagerProxy proxy;

			public void Initialize() { proxy.Initialize(); }
			public void Login(bool forceRelogin) { proxy.Login(forceRelogin); }
			public bool LoginDone() { return proxy.LoginDone(); }
			public bool LoginSuccessful() { return proxy.LoginSuccessful(); }
			public void OnStart() { calls.Add("OnStart"); proxy.OnStart(); }
			public void OnStop() { calls.Add("OnStop"); proxy.OnStop(); }
			public void OnDestroy() { calls.Add("OnDestroy"); proxy.OnDestroy(); }
		}

		[Fact]
		public void PauseResumeAndQuitReachTheProxy()
		{
			Game.AddAdManager();
			FrameLoop.Frame(0.05f);
			// The frame above lets the manager set up its proxy before it is read here and
			// replaced with the recorder wrapping it.
			FieldInfo field = typeof(AdManager).GetField("proxy", BindingFlags.Static | BindingFlags.NonPublic);
			RecordingProxy recorder = new RecordingProxy { proxy = (IAdManagerProxy)field.GetValue(null) };
			field.SetValue(null, recorder);

			FrameLoop.Pause(true);
			FrameLoop.Pause(false);
			FrameLoop.Quit();

			// Pause true maps to OnStop, pause false to OnStart and quit to OnDestroy.
			Assert.Equal(new[] { "OnStop", "OnStart", "OnDestroy" }, recorder.calls);
		}

		[Fact]
		public void DestroyedAdSpaceIsUnregisteredAndItsContentFreedWithTheLastOne()
		{
			Game.AddAdManager();
			AdSpaceGUIComponent first = Game.AddAdSpace("First", 1001);
			AdSpaceGUIComponent second = Game.AddAdSpace("Second", 1001, 0.5f);
			Assert.True(Game.RunUntil(() => Game.ShowsAd(first) && Game.ShowsAd(second)));
			AdSpaceGUI firstAdSpace = Game.AdSpaceOf(first);
			AdContent content = firstAdSpace.AdContent;
			// Both spaces use the same ad space id and end up sharing one AdContent object.
			Assert.Same(content, Game.AdSpaceOf(second).AdContent);

			Object.Destroy(first.gameObject);
			Game.Run(1);
			Assert.DoesNotContain(firstAdSpace, AdManager.adSpaces);
			// The second space still uses the content, so it keeps its texture.
			Assert.Equal(AdContent.AdContentState.HAS_CONTENT, content.State);

			Object.Destroy(second.gameObject);
			// No frame runs between this Destroy and the asserts, so freeing happens at once when
			// the last user goes.
			Assert.Empty(AdManager.adSpaces);
			Assert.Equal(AdContent.AdContentState.UNKOWN, content.State);
			Assert.Null(content.texture);
		}

		[Fact]
		public void DisabledOrInvisibleAdSpaceIsNotTracked()
		{
			Game.AddAdManager();
			AdSpaceGUIComponent adSpace = Game.AddAdSpace("Banner", 1001);
			Assert.True(Game.RunUntil(() => Game.ShowsAd(adSpace)));
			AdSpaceGUI gui = Game.AdSpaceOf(adSpace);

			adSpace.enabled = false;
			Game.Run(1);
			// A disabled component counts as not visible, which also stops tracking until it is
			// enabled again.
			Assert.False(gui.IsVisible());
			Assert.False(gui.IsTracking());
			adSpace.enabled = true;
			Game.Run(1);
			Assert.True(gui.IsTracking());

			// The visibility messages alone switch tracking off and on, with the component left
			// enabled.
			FrameLoop.Send(adSpace.gameObject, "OnBecameInvisible");
			Game.Run(1);
			Assert.False(gui.IsTracking());
			FrameLoop.Send(adSpace.gameObject, "OnBecameVisible");
			Game.Run(1);
			Assert.True(gui.IsTracking());
		}
	}
}
