// Stand-in for the Unity engine (UnityEngine.Application). OpenURL and ExternalEval stand in
// for the browser: they print and keep what they got.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>The running player.</summary>
	public static class Application
	{
		/// <summary>The URLs opened, in order (host side).</summary>
		public static readonly List<string> openedUrls = new List<string>();

		/// <summary>The scripts handed to the page, in order (host side).</summary>
		public static readonly List<string> evaluatedScripts = new List<string>();

		/// <summary>The platform; settable by the host.</summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;

		public static bool isWebPlayer
		{
			get { return platform == RuntimePlatform.OSXWebPlayer || platform == RuntimePlatform.WindowsWebPlayer; }
		}

		/// <summary>The web player's page address; settable by the host.</summary>
		public static string absoluteURL { get; set; } = "";

		/// <summary>The web player's src attribute; settable by the host.</summary>
		public static string srcValue { get; set; } = "";

		public static string dataPath
		{
			get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); }
		}

		public static string temporaryCachePath
		{
			get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "UnityEngineStandIn")).FullName; }
		}

		public static void OpenURL(string url)
		{
			Console.WriteLine("Application.OpenURL: " + url);
			openedUrls.Add(url);
		}

		public static void ExternalEval(string script)
		{
			Console.WriteLine("Application.ExternalEval: " + script);
			evaluatedScripts.Add(script);
		}
	}
}
