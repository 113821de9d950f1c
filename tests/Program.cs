using System;
using System.IO;
using eldalio.Tests;
using UnityEngine;

namespace Zenvoro.Tests
{
    /// <summary>
    /// Starts the app's QnD test harness as the app would, runs engine frames until it is done,
    /// and exits 1 when a test failed.
    /// </summary>
    public static class Program
    {
        private static readonly TimeSpan TimeLimit = TimeSpan.FromMinutes(20);

        public static int Main(string[] args)
        {
            // Removing the last run's folder first means the cache and PlayerPrefs start empty, so
            // nothing one run stored can change the next.
            string root = Path.Combine(AppContext.BaseDirectory, "zenvoro-tests");
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
            EngineHost.TemporaryCachePath = Path.Combine(root, "cache");
            EngineHost.PlayerPrefsPath = Path.Combine(root, "PlayerPrefs.txt");
            EngineHost.DataPath = Path.Combine(AppContext.BaseDirectory, "Assets");

            // The content server stand-in that .ci/run starts.
            string serverURL = Environment.GetEnvironmentVariable("ZENVORO_SERVER_URL");
            if (!string.IsNullOrEmpty(serverURL))
            {
                belmevel.Internal.ServerAuthManager.GetAuthPrefsController().ServerURL = serverURL;
            }

            // The app's own harness, as the app starts it: a GameObject carrying ARPTestBehaviour.
            new GameObject("ARPTestBehaviour").AddComponent<ARPTestBehaviour>();
            // One frame before the loop lets the harness start before its run is polled.
            EngineHost.RunFrame();

            // A wall-clock cap, so a test that never finishes fails the run with 1 instead of
            // hanging it.
            DateTime end = DateTime.UtcNow + TimeLimit;
            while (!QnDTestRunner.LastRun.IsDone)
            {
                if (DateTime.UtcNow > end)
                {
                    Console.WriteLine("The tests ran past " + TimeLimit.TotalMinutes + " minutes.");
                    return 1;
                }
                EngineHost.RunFrame();
            }
            return QnDTestRunner.LastRun.TestsFailed > 0 ? 1 : 0;
        }
    }
}
