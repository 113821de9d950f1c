/*
 * Runs a fixed set of test classes when this component is in a scene: Unity calls Start once,
 * which gathers the test types into an array and passes that array to QnDTestRunner.RunTests in a
 * single call. No state is kept, and nothing else in the class touches the list.
 */
using System;
using UnityEngine;
using eldalio.Tests;

/// <summary>
/// Has to be attached to a GameObject in a loaded scene for Start to run; without that, no tests
/// are started.
/// </summary>
public class ARPTestBehaviour : MonoBehaviour 
{
    void Start () 
    {
        // Only types listed here are handed over, so a new test class is not run until its typeof
        // entry is added; the blank lines only group related entries and mean nothing to the code.
        Type[] testClasses = new Type[]
        {
            typeof(Zenvoro.Content.Cache.FileCacheDBTests),
            typeof(Zenvoro.Content.Cache.FileCacheEntryTests),
			typeof(Zenvoro.Content.Cache.FileCacheManagerTests),
            typeof(Zenvoro.Content.Cache.DownloadCacherTests),
            typeof(belmevel.Internal.ChannelListRequestTests),
            typeof(Zenvoro.Content.ARP.ChannelDownloadTests),
            typeof(belmevel.Internal.LandingPageDownloadTests),
			
            typeof(ContentConfigTests),
            typeof(SceneContentTests),
            typeof(SceneContentLoadableTests),
            typeof(SceneContentAudioTests),
            typeof(ScenePlayerTests),
			typeof(Zenvoro.Logging.LoggerTests),
			
			typeof(belmevel.Internal.GalleryDBTests),
            typeof(Zenvoro.Analytics.LogTests),
            typeof(Zenvoro.Analytics.AnalyticUploadTests),
            
            typeof(Zenvoro.Content.MajMinBuildInfoTests),
            typeof(AppInfoTests),
            
            typeof(ARPManifestParserTests),
			
			typeof(Zenvoro.Misc.StringConverterTests),
			
			typeof(Zenvoro.Analytics.Tests.MixpanelTests),
            
            typeof(belmevel.Internal.ChannelDBTests),
            typeof(belmevel.Internal.SceneDBTests),
            typeof(belmevel.Internal.ManifestDBTests),
            typeof(belmevel.Internal.ARPFileDBTests),
            typeof(belmevel.Internal.UnlockCodeDBTests),
            typeof(belmevel.Internal.ARPFileDBFileTests),
            typeof(belmevel.Internal.SyncUtilTests),
            typeof(Zenvoro.Content.ArchiveOpTests),
            typeof(belmevel.Internal.BelmevelPageBridgeTests),
            typeof(belmevel.Internal.BelmevelPrefsTests),
            typeof(belmevel.Internal.ThreeDInputTests),
            typeof(Zenvoro.Content.StandardCameraViewerTests),
            typeof(Zenvoro.Content.CameraPanTests),
            typeof(Zenvoro.Content.VRCamTests),
            typeof(Zenvoro.Content.VuforiaViewerTests),
            typeof(Zenvoro.Content.ARP.ViewerSwitchTests),
            typeof(Zenvoro.Content.ARP.PageBridgeTests),
            typeof(Zenvoro.Content.ARP.StartTests),
            typeof(belmevel.Internal.CameraAccessTests),
            typeof(Zenvoro.Content.ARP.SystemDialogTests),
            typeof(Zenvoro.Content.ARP.ScreenShotTests),
            typeof(Zenvoro.Content.ARP.CompositeScreenShotTests),
            typeof(Zenvoro.Content.ARP.GalleryTests),
            typeof(Zenvoro.Content.ARP.ShareTests),
        };
        
        // The call is made once the whole array is built, so the runner receives every listed type
        // at once.
        QnDTestRunner.RunTests(testClasses);
    }
}
