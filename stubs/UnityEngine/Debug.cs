// Stand-in for the Unity engine (UnityEngine.Debug): the log goes to the console.
using System;

namespace UnityEngine
{
	/// <summary>The player's log.</summary>
	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}
}
