// Stand-in for the Unity engine (UnityEngine.Security): the web player's socket policy fetch.
// It fetches nothing: it keeps each host and port asked for and answers policyServed.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Web player security.</summary>
	public static class Security
	{
		/// <summary>The "ip:port" pairs asked for (host side).</summary>
		public static readonly List<string> prefetched = new List<string>();

		/// <summary>Whether a policy is served (host side).</summary>
		public static bool policyServed = true;

		public static bool PrefetchSocketPolicy(string ip, int atPort)
		{
			prefetched.Add(ip + ":" + atPort);
			return policyServed;
		}
	}
}
