// Stand-in for UnityEngine.Application and UnityEngine.Screen (Unity engine).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>The folder behind persistentDataPath: setting GAME_DATA_DIR, else a folder under the user's home.</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static string version { get; set; } = "1.0.0";

        /// <summary>The last URL the game asked to open (nothing opens here).</summary>
        public static string LastOpenedUrl { get; private set; }
        public static void OpenURL(string url)
        {
            LastOpenedUrl = url;
            Debug.Log("OpenURL: " + url);
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }
}
