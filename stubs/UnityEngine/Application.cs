// Part of the stand-in for the Unity engine: Application, Time, Screen and SystemInfo as seen in
// the editor's play mode on a desktop machine.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        private static int targetFrameRateValue = -1;

        /// <summary>
        /// Always true here, and platform is always WindowsEditor whatever machine runs it, unlike
        /// Unity, where both follow the actual build and platform.
        /// </summary>
        public static bool isEditor
        {
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.WindowsEditor; }
        }

        public static string unityVersion
        {
            get { return "5.3.4f1"; }
        }

        public static string version
        {
            get { return "1.0"; }
        }

        public static string dataPath
        {
            get { return EngineHost.DataPath.Replace('\\', '/').TrimEnd('/'); }
        }

        public static string streamingAssetsPath
        {
            get { return dataPath + "/StreamingAssets"; }
        }

        public static string temporaryCachePath
        {
            get
            {
                string path = EngineHost.TemporaryCachePath.Replace('\\', '/').TrimEnd('/');
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// The value is only stored, unlike Unity, which paces frames by it; the player's loop
        /// keeps its own fixed 30 frames a second.
        /// </summary>
        public static int targetFrameRate
        {
            get { return targetFrameRateValue; }
            set { targetFrameRateValue = value; }
        }

        /// <summary>
        /// Prints the URL on standard output instead of opening it in the browser as Unity does.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("Application.OpenURL: " + url);
        }
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static int frames;
        private static float delta = 0.02f;
        private static float gameTime;

        public static int frameCount
        {
            get { return frames; }
        }

        // The length of the last frame, in seconds.
        public static float deltaTime
        {
            get { return delta; }
        }

        // Game time at the start of this frame.
        public static float time
        {
            get { return gameTime; }
        }

        // Wall-clock time, read live on every call.
        public static float realtimeSinceStartup
        {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }

        internal static void Advance(float step)
        {
            frames++;
            delta = step;
            gameTime += step;
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        private static ScreenOrientation orientationValue = ScreenOrientation.LandscapeLeft;
        private static int sleepTimeoutValue = SleepTimeout.SystemSetting;

        /// <summary>
        /// Fixed at 1280 by 720 pixels and 96 dpi, not read from the real display as in Unity.
        /// </summary>
        public static int width
        {
            get { return 1280; }
        }

        public static int height
        {
            get { return 720; }
        }

        public static float dpi
        {
            get { return 96f; }
        }

        public static ScreenOrientation orientation
        {
            get { return orientationValue; }
            set { orientationValue = value; }
        }

        public static int sleepTimeout
        {
            get { return sleepTimeoutValue; }
            set { sleepTimeoutValue = value; }
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel
        {
            get
            {
                try
                {
                    const string productFile = "/sys/class/dmi/id/product_name";
                    if (File.Exists(productFile))
                    {
                        string product = File.ReadAllText(productFile).Trim();
                        if (product.Length > 0)
                        {
                            return product;
                        }
                    }
                }
                catch (Exception)
                {
                    // Fall back to the machine name below.
                }
                return Environment.MachineName;
            }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }

        // Only once the host has fed a gyroscope.
        public static bool supportsGyroscope
        {
            get { return Input.gyro.present; }
        }
    }
}
