// Part of the stand-in for the Unity engine: the host API that takes the place of the editor
// (the player and the tests run frames, register scenes and choose the data folders here).
using System;
using System.IO;

namespace UnityEngine
{
    public static class EngineHost
    {
        private static string dataPath;
        private static string temporaryCachePath;
        private static string playerPrefsPath;

        // The project's Assets folder; UNITY_DATA_PATH overrides the default <current directory>/Assets.
        public static string DataPath
        {
            get { return dataPath ?? (dataPath = FromEnvironment("UNITY_DATA_PATH", Path.Combine(Directory.GetCurrentDirectory(), "Assets"))); }
            set { dataPath = value; }
        }

        // UNITY_TEMP_CACHE_PATH overrides the default <temp>/Zenvoro/cache.
        public static string TemporaryCachePath
        {
            get { return temporaryCachePath ?? (temporaryCachePath = FromEnvironment("UNITY_TEMP_CACHE_PATH", Path.Combine(Path.GetTempPath(), "Zenvoro", "cache"))); }
            set { temporaryCachePath = value; }
        }

        // UNITY_PLAYERPREFS_PATH overrides the default <temp>/Zenvoro/PlayerPrefs.txt.
        public static string PlayerPrefsPath
        {
            get { return playerPrefsPath ?? (playerPrefsPath = FromEnvironment("UNITY_PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), "Zenvoro", "PlayerPrefs.txt"))); }
            set { playerPrefsPath = value; }
        }

        // Registers a scene in build order: the first one added has build index 0.
        public static void AddScene(string name, Action build)
        {
            SceneManagement.SceneManager.Register(name, build);
        }

        // Runs one frame, with the real time since the previous frame as its time step.
        public static void RunFrame()
        {
            PlayerLoop.RunFrame();
        }

        // ---- Input: the devices stay quiet until fed; a feed is seen from the next frame on ----

        // The fingers on the screen (fingerId, position, phase); deltas are measured by the engine.
        public static void SetTouches(params Touch[] touches)
        {
            Input.FeedTouches(touches);
        }

        public static void SetKey(KeyCode key, bool held)
        {
            Input.FeedKey(key, held);
        }

        // Gives the device a gyroscope, with its attitude and gravity vector.
        public static void SetGyro(Quaternion attitude, Vector3 gravity)
        {
            Input.gyro.Feed(attitude, gravity);
        }

        // A click on the IMGUI button that shows this text: the next GUI.Button drawn with it returns true.
        public static void ClickButton(string text)
        {
            GUI.FeedClick(text);
        }

        private static string FromEnvironment(string variable, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
