/*
 * Fetches a socket policy for a URL's host before network use, but only in the Unity web player,
 * and retries until it succeeds or hits a limit. A static lock guards both the locked flag and the
 * host cache, so Lock and UnLock pause all prefetching and concurrent callers run one at a time.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using UnityEngine;
using SolveTo;
using System.Threading;

namespace SolveTo.Utils
{
	public static class PrefetchSocketPolicy
	{
		public enum PrefetchState : int {
			PREFETCH_TRUE,
			PREFETCH_FALSE,
			PREFETCH_LOCKED
		}
		
		private static object staticLock = new object();
		
		/// <summary>
		/// Hosts whose policy prefetch succeeded; later calls for them skip the DNS lookup and the
		/// prefetch.
		/// </summary>
		private static List<string> hostList = new List<string>();
		
		private static bool locked = false;
		
		public static void Lock()
		{
			lock (staticLock) {
				locked = true;
			}
		}

		public static void UnLock()
		{
			lock (staticLock) {
				locked = false;
			}
		}

		private static PrefetchState Prefetch(string url)
		{
			lock (staticLock) {
				if (locked) {
					return PrefetchState.PREFETCH_LOCKED;
				}
				
				// only relevant in the web player
				if (Application.platform != RuntimePlatform.OSXWebPlayer && 
				    Application.platform != RuntimePlatform.WindowsWebPlayer) {
					return PrefetchState.PREFETCH_TRUE;
				}
				
				Uri uri = new Uri(url);
				if (!hostList.Contains(uri.Host)) {
					// Uses the first address the DNS lookup returns.
					IPEndPoint endpoint = new IPEndPoint(Dns.GetHostEntry(uri.Host).AddressList[0], Config.socketPolicyServerPort);
				
					bool result = UnityEngine.Security.PrefetchSocketPolicy(endpoint.Address.ToString(), Config.socketPolicyServerPort);
				
					if (result == true) {
						hostList.Add(uri.Host);
					} else {
						return PrefetchState.PREFETCH_FALSE;
					}
				}
			
				return PrefetchState.PREFETCH_TRUE;
			}
		}

		public static PrefetchState ExecutePrefetch(string url, int maxAttempts)
		{
			PrefetchState state = PrefetchState.PREFETCH_FALSE;
			
			int attempts = 0;
			// Locked states don't count as attempts, so the loop keeps sleeping in 100 ms steps
			// until UnLock. With maxAttempts 2, the third failed prefetch breaks out and returns
			// PREFETCH_FALSE.
			while ((state = Prefetch(url)) != PrefetchState.PREFETCH_TRUE) {
				if (state != PrefetchState.PREFETCH_LOCKED) {
					++attempts;
				}
				if (attempts > maxAttempts) {
					break;
				}
				Thread.Sleep(100);
			}
			
			return state;
		}
	}
}
