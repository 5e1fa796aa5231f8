// Stand-in for the Unity engine (UnityEngine.SystemInfo).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	/// <summary>Facts about the device.</summary>
	public static class SystemInfo
	{
		/// <summary>A hex identifier, the same on every run on this machine.</summary>
		public static string deviceUniqueIdentifier
		{
			get { return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))); }
		}
	}
}
