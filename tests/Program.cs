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

            QnDTestRunner.RunTests(
                typeof(belmevel.Internal.ChannelDBTests),
                typeof(belmevel.Internal.SceneDBTests),
                typeof(belmevel.Internal.ManifestDBTests),
                typeof(belmevel.Internal.ARPFileDBTests),
                typeof(belmevel.Internal.UnlockCodeDBTests),
                typeof(belmevel.Internal.ARPFileDBFileTests),
                typeof(belmevel.Internal.GalleryDBTests),
                typeof(belmevel.Internal.SyncUtilTests),
                typeof(Zenvoro.Content.ArchiveOpTests),
                typeof(belmevel.Internal.BelmevelPageBridgeTests),
                typeof(belmevel.Internal.BelmevelPrefsTests),
                typeof(Zenvoro.Content.Cache.FileCacheDBTests),
                typeof(Zenvoro.Content.Cache.FileCacheEntryTests),
                typeof(Zenvoro.Content.Cache.FileCacheManagerTests),
                typeof(Zenvoro.Content.Cache.DownloadCacherTests),
                typeof(belmevel.Internal.ChannelListRequestTests),
                typeof(Zenvoro.Content.ARP.ChannelDownloadTests),
                typeof(belmevel.Internal.LandingPageDownloadTests),
                typeof(belmevel.Internal.ThreeDInputTests),
                typeof(Zenvoro.Content.StandardCameraViewerTests),
                typeof(Zenvoro.Content.CameraPanTests),
                typeof(Zenvoro.Content.VRCamTests),
                typeof(Zenvoro.Content.VuforiaViewerTests),
                typeof(Zenvoro.Content.ARP.ViewerSwitchTests),
                typeof(ContentConfigTests),
                typeof(Zenvoro.Content.MajMinBuildInfoTests),
                typeof(AppInfoTests),
                typeof(ARPManifestParserTests),
                typeof(Zenvoro.Misc.StringConverterTests),
                typeof(SceneContentTests),
                typeof(SceneContentLoadableTests),
                typeof(SceneContentAudioTests),
                typeof(ScenePlayerTests),
                typeof(Zenvoro.Content.ARP.PageBridgeTests),
                typeof(Zenvoro.Content.ARP.StartTests),
                typeof(belmevel.Internal.CameraAccessTests),
                typeof(Zenvoro.Content.ARP.SystemDialogTests),
                typeof(Zenvoro.Content.ARP.ScreenShotTests),
                typeof(Zenvoro.Content.ARP.CompositeScreenShotTests),
                typeof(Zenvoro.Content.ARP.GalleryTests),
                typeof(Zenvoro.Content.ARP.ShareTests),
                typeof(Zenvoro.Logging.LoggerTests),
                typeof(Zenvoro.Analytics.LogTests),
                typeof(Zenvoro.Analytics.AnalyticUploadTests),
                typeof(Zenvoro.Analytics.Tests.MixpanelTests)
            );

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
