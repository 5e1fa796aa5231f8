/*
 * Starts a GET download for each URL on entry and reports done once every download has called back
 * or the timeout has passed. Update must run after OnEnter, which sets the start time and pending
 * count that Update checks.
 */
using UnityEngine;

using SolveTo.Utils;

namespace SolveTo {
	class AdManagerUserMatchingState : State {
		private static readonly float TIMEOUT = 3;

		private string[] urls = null;
		private int activeDownloads = 0;

		private float startTime;
		private bool isDone = false;

		internal bool IsDone {
			get { return isDone; }
		}

		internal AdManagerUserMatchingState(string[] urls) : base("AdManagerUserMatchingState") {
			this.urls = urls;
		}

		internal override void Update(float time) {
			// If the state was entered at time 10 with downloads still pending, Update(13.5)
			// reports done because 13 < 13.5. With no URLs, it is done on the first Update.
			isDone = (activeDownloads == 0 || startTime + TIMEOUT < time);
		}

		internal override void OnEnter(State prevState) {
			Logger.Log("OnEnter: " + GetName(), AdManager.VerboseMode.VERBOSE_LEVEL_3);

			active = true;

			startTime = Time.time;
			for (int i = 0; i < urls.Length; i++) {
				activeDownloads += 1;
				Download.Create(urls[i], Download.Method.GET, DownloadDone, null, null).Start();
			}
		}

		internal override void OnLeave(State nextState) {
			Logger.Log("OnLeave: " + GetName(), AdManager.VerboseMode.VERBOSE_LEVEL_3);

			active = false;
		}

		protected void DownloadDone(Download d) {
			Logger.Log("UserMatching done: "+d.Response.RequestUri.Host, AdManager.VerboseMode.VERBOSE_LEVEL_3);
			// Each callback lowers the count that Update compares with zero.
			activeDownloads -= 1;
		}
	}
	
}
