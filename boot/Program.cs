// The start: does the Unity player's part. Builds the scene, then runs the frame loop at real speed until
// Application.Quit or, when a number of seconds is given as the first argument, until they have passed.
using System.Globalization;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : -1f;
        EngineLoop.ResetWorld();
        SceneBuilder.Start();
        EngineLoop.RunRealtime(seconds);
        PlayerPrefs.Save();
    }
}
