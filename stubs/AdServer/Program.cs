// Part of the ad network stand-in (not the real ad network).
using System;
using System.IO;
using System.Threading;

namespace AdServer
{
	/// <summary>
	/// Runs the stand-in on a port until killed.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			int port;
			if (args.Length < 1 || !int.TryParse(args[0], out port) || port < 1 || port > 65535)
			{
				Console.Error.WriteLine("usage: AdServer PORT");
				return 2;
			}
			AdNetwork network = new AdNetwork(Path.Combine(AppContext.BaseDirectory, "settings.json"));
			network.Start(port);
			Console.WriteLine("AdServer listening on port " + port);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
