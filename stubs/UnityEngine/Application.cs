// Stand-in for the Unity engine: Application (paths, version, platform), RuntimePlatform, Screen.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        static string assets;

        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string productName { get { return "GameCore"; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static int targetFrameRate = -1;

        // stand-in: the Assets folder, from GAMECORE_ASSETS or the nearest folder above holding Assets/
        public static string dataPath
        {
            get {
                if (assets != null) return assets;
                string env = Environment.GetEnvironmentVariable("GAMECORE_ASSETS");
                if (!string.IsNullOrEmpty(env)) return assets = Path.GetFullPath(env);
                foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                        if (Directory.Exists(Path.Combine(d.FullName, "Assets"))) return assets = Path.Combine(d.FullName, "Assets");
                return assets = Path.GetFullPath("Assets");
            }
        }

        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        public static string persistentDataPath
        {
            get {
                string p = Environment.GetEnvironmentVariable("GAMECORE_DATA");
                if (string.IsNullOrEmpty(p))
                    p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "GameCore");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        /// <summary>
        /// Unity returns the version from the player settings; here it is the GameCore assembly's
        /// major.minor.build, with an unset build (-1) shown as 0, or 0.0.0 when that assembly is
        /// not loaded.
        /// </summary>
        public static string version
        {
            get {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                    if (a.GetName().Name == "GameCore") {
                        Version v = a.GetName().Version;
                        return v.Major + "." + v.Minor + "." + Math.Max(0, v.Build);
                    }
                return "0.0.0";
            }
        }

        public static void Quit() { PlayerLoop.quitRequested = true; } // the host sends OnApplicationQuit and stops
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1920 by 1080, where Unity reports the real screen size.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
        public static bool autorotateToPortrait, autorotateToPortraitUpsideDown;
    }
}
