using belmevel.Internal;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenvoro.Content;
using Zenvoro.Content.ARP;
using Zenvoro.Rendering;

namespace Zenvoro.Player
{
    /// <summary>
    /// The app's two scenes as the editor holds them, built with the app's own classes: scene 0 with the
    /// SetupController and the push registration (scene 1 loads beside it, so it hears the analytics session
    /// that the SetupController starts), and scene 1 with the app's sequence, its message handlers, its viewers,
    /// its input (the event system with the app's 3D input module), the camera-denied overlay and its photos.
    /// A scene's objects are made inactive, joined, then woken up, as a scene load does.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// This name must match CustomNextLevelName on the SetupController, which is set from this
        /// constant.
        /// </summary>
        public const string SetupSceneName = "Setup";
        public const string MainSceneName = "Main";

        private static bool registered;

        // Scene 0 and scene 1, in build order, once a process.
        public static void Register()
        {
            // Register may be called more than once, but the scenes are added to the EngineHost
            // only on the first call.
            if (registered)
            {
                return;
            }
            registered = true;
            EngineHost.AddScene(SetupSceneName, BuildSetupScene);
            EngineHost.AddScene(MainSceneName, BuildMainScene);
        }

        private static void BuildSetupScene()
        {
            // The page view prefab is an asset, not a scene object: it lies asleep under an inactive holder.
            GameObject prefabs = NewObject("Prefabs");
            GameObject viewPrefab = NewObject("CoherentUIView", prefabs);
            // The view is active itself but stays inactive in the hierarchy, because its holder is
            // never activated, so its components do not wake here.
            viewPrefab.SetActive(true);
            viewPrefab.AddComponent<Camera>();
            CoherentUIView view = viewPrefab.AddComponent<CoherentUIView>();
            view.Page = "coui://uiresources/prelanding/default.html";
            view.UseCameraDimensions = true;

            GameObject setup = NewObject("SetupController");
            SetupController controller = setup.AddComponent<SetupController>();
            controller.CUIInstaller = setup.AddComponent<CoherentInstaller>();
            controller.CoherentPrefab = view;
            // This must be the name the main scene was added under in Register.
            controller.CustomNextLevelName = MainSceneName;
            controller.RetryRefreshDuration = 1.0f;
            setup.AddComponent<MixpanelPushBehaviour>();

            // Only the controller is woken. The prefab holder stays inactive for the life of the
            // scene.
            setup.SetActive(true);
        }

        private static void BuildMainScene()
        {
            GameObject viewers = NewObject("SceneViewerManager");
            SceneViewerManager viewerManager = viewers.AddComponent<SceneViewerManager>();
            // These components all share the one SceneViewerManager, so they act on the same
            // viewers.
            viewers.AddComponent<ARPSceneViewerEventHandlerBehaviour>().ViewerManager = viewerManager;
            viewers.AddComponent<InputManager>().ViewerManager = viewerManager;
            viewers.AddComponent<BelmevelCameraAccessDisplay>();

            GameObject sequence = NewObject("ChannelSequence");
            ChannelSequenceBehaviour channelSequence = sequence.AddComponent<ChannelSequenceBehaviour>();
            channelSequence.ViewerManager = viewerManager;
            sequence.AddComponent<ChannelSequenceMonitorBehaviour>();

            GameObject app = NewObject("AppSequence");
            AppSequenceBehaviour appSequence = app.AddComponent<AppSequenceBehaviour>();
            appSequence.ContentController = channelSequence;
            app.AddComponent<CoherentChannelListBridgeBehaviour>();

            GameObject handlers = NewObject("MessageHandlers");
            handlers.AddComponent<SyncMessageHandlerBehaviour>().AppSequenceMgr = appSequence;
            handlers.AddComponent<AnalyticsMessageHandlerBehaviour>();
            handlers.AddComponent<ThreeDInputWatcher>();
            handlers.AddComponent<InputMessageBehaviour>();
            handlers.AddComponent<BelmevelInputProviderBehaviour>();
            handlers.AddComponent<DeviceSleepBehaviour>().ViewManager = viewerManager;

            GameObject eventSystem = NewObject("EventSystem");
            eventSystem.AddComponent<EventSystem>();
            eventSystem.AddComponent<ThreeDInputModule>();

            // The photos: the bridge to the page, and the shot with its shutter camera (off until a shot)
            // and shutter anims.
            GameObject photos = NewObject("ScreenShots");
            // The shutter camera is never activated here, so it stays off even after its parent
            // wakes.
            GameObject shutterCam = NewObject("ShutterCam", photos);
            shutterCam.AddComponent<Camera>();
            shutterCam.AddComponent<CameraEventBroadcaster>();
            AnimSequenceBehaviour shutterAnims = photos.AddComponent<AnimSequenceBehaviour>();
            shutterAnims.AnimManifestText = "a 0 6 capture once\na 7 12 open once\n";
            ScreenShotBehaviour shots = photos.AddComponent<ScreenShotBehaviour>();
            shots.ShutterCamGO = shutterCam;
            shots.AnimSequence = shutterAnims;
            // These names must match the anim names in the manifest text above.
            shots.AnimName_Capture = "capture";
            shots.AnimName_Open = "open";
            photos.AddComponent<ScreenShotBridge>().ScreenShotCaptureBhvr = shots;

            // All references were set while the objects were asleep. Each SetActive wakes one
            // object's components, so their Awake and OnEnable calls run in the order of these
            // lines.
            sequence.SetActive(true);
            viewers.SetActive(true);
            app.SetActive(true);
            eventSystem.SetActive(true);
            handlers.SetActive(true);
            photos.SetActive(true);
        }

        /// <summary>
        /// Objects are created inactive so that their components can be added and wired before any
        /// Awake runs.
        /// </summary>
        private static GameObject NewObject(string name, GameObject parent = null)
        {
            GameObject gameObject = new GameObject(name);
            gameObject.SetActive(false);
            if (parent != null)
            {
                gameObject.transform.parent = parent.transform;
            }
            return gameObject;
        }
    }
}
