using System;
using System.Threading;
using UnityEngine;

/// <summary>
/// The host's part of a game: a scene built in code with the SDK's components (an ad manager with
/// debugging on, two ad spaces, a camera with AdSpaceDebug), run by the frame loop for the seconds
/// given on the command line; then what the last frame drew.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        float seconds;
        if (args.Length < 1 || !float.TryParse(args[0], out seconds))
        {
            Console.Error.WriteLine("usage: Game SECONDS");
            return 2;
        }

        AdManagerComponent adManager = new GameObject("AdManager").AddComponent<AdManagerComponent>();
        adManager.debugging = true;
        adManager.verbose = SolveTo.AdManager.VerboseMode.VERBOSE_LEVEL_3;

        AddAdSpace("TopBanner", 1001, new Vector3(0.05f, 0.9f, 0));
        AddAdSpace("BottomBanner", 1002, new Vector3(0.5f, 0.1f, 0));
        new GameObject("Camera").AddComponent<AdSpaceDebug>();

        for (float end = Time.time + seconds; Time.time < end; )
        {
            FrameLoop.Frame(1 / 30f);
            Thread.Sleep(33);
        }

        Console.WriteLine("Last frame drew:");
        foreach (var drawn in GUI.textures)
            Console.WriteLine("  texture " + drawn.texture.width + "x" + drawn.texture.height + " at " + drawn.position + ", texCoords " + drawn.texCoords);
        foreach (var line in GL.lines)
            Console.WriteLine("  outline " + line.color + ": " + string.Join(" ", line.vertices));
        foreach (string label in GUI.labels)
            Console.WriteLine("  label: " + label.Replace("\n", "\n         "));

        FrameLoop.Quit();
        return 0;
    }

    private static void AddAdSpace(string name, int adSpaceId, Vector3 position)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.transform.position = position;
        AdSpaceGUIComponent adSpace = gameObject.AddComponent<AdSpaceGUIComponent>();
        adSpace.adSpaceIDWindows = adSpaceId;
        adSpace.defaultTexture = new Texture2D(320, 50);
    }
}
