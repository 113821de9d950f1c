// Part of the stand-in for the Unity engine: UnityEngine.SceneManagement, where "scenes" are
// builder callbacks registered by the host in build order.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        private readonly int index;
        private readonly string sceneName;

        internal Scene(int index, string sceneName)
        {
            this.index = index;
            this.sceneName = sceneName;
        }

        public int buildIndex
        {
            get { return index; }
        }

        public string name
        {
            get { return sceneName ?? ""; }
        }
    }

    public static class SceneManager
    {
        private sealed class SceneEntry
        {
            public string name;
            public Action build;
        }

        private static readonly List<SceneEntry> scenes = new List<SceneEntry>();
        private static readonly List<KeyValuePair<int, LoadSceneMode>> pendingLoads = new List<KeyValuePair<int, LoadSceneMode>>();
        private static Scene activeScene = new Scene(-1, "");

        internal static void Register(string name, Action build)
        {
            scenes.Add(new SceneEntry { name = name, build = build });
        }

        public static Scene GetActiveScene()
        {
            return activeScene;
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= scenes.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            pendingLoads.Add(new KeyValuePair<int, LoadSceneMode>(sceneBuildIndex, mode));
        }

        /// <summary>
        /// A scene is found only by its exact registered name here, whereas Unity also accepts the
        /// scene's path.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            int index = scenes.FindIndex(entry => entry.name == sceneName);
            if (index < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            pendingLoads.Add(new KeyValuePair<int, LoadSceneMode>(index, mode));
        }

        // Runs the scene loads asked for since the last frame, at the start of this one.
        internal static void LoadPendingScenes()
        {
            while (pendingLoads.Count > 0)
            {
                KeyValuePair<int, LoadSceneMode> load = pendingLoads[0];
                pendingLoads.RemoveAt(0);
                SceneEntry entry = scenes[load.Key];
                if (load.Value == LoadSceneMode.Single)
                {
                    PlayerLoop.DestroyAllRoots();
                    activeScene = new Scene(load.Key, entry.name);
                }
                try
                {
                    entry.build?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
