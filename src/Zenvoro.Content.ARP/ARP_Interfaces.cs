/*
 * Declares the contracts for the ARP content layer: how a channel list is requested, how channels
 * are downloaded and synced, how channels and ARP scenes are loaded and unloaded in sequence, and
 * how a web UI controller hears about each stage. Several services come in two parts: a read-only
 * Status interface that exposes events and progress, and a derived interface that adds the
 * commands. Code that only observes can therefore be given the status side alone. The controller's
 * events carry requests from the page into the app, and its Notify methods push each started,
 * progress, completed or failed stage back out. The load-operation interfaces all combine
 * IEnumerator with ICompletionChecker, so an operation can be stepped as an enumerator, for
 * example by a Unity coroutine, or polled for completion.
 */
using System;
using UnityEngine;
using eldalio.Operations;


namespace Zenvoro.Content.ARP
{

    // -----------------------------------------
    // Systems API
    
    // Channel List/SyncObject download
    
    public delegate void ChannelListRequestStartedDelegate              (string unlockCode);
    /// <summary>
    /// Carries the same unlock code as the started event, so a listener can tie each progress
    /// report to the request it belongs to.
    /// </summary>
    public delegate void ChannelListRequestProgressDelegate              (string unlockCode, float progress);
    /// <summary>
    /// The response type comes from belmevel.Internal; this layer passes it on without exposing its
    /// fields.
    /// </summary>
    public delegate void ChannelListRequestResponseDelegate              (string unlockCode, belmevel.Internal.IChannelListResponse response);

    
    /// <summary>
    /// Read-only side of the channel-list bridge: one flag and three events, with no way to start a
    /// request.
    /// </summary>
    public interface IChannelListBridgeStatus
    {
        bool IsRequesting { get; }
        event ChannelListRequestStartedDelegate  ChannelListRequestStartedEvent;
        event ChannelListRequestProgressDelegate ChannelListRequestProgressEvent;
        event ChannelListRequestResponseDelegate ChannelListResponseEvent;
    }

    /// <summary>
    /// Adds the single command; it takes no unlock code, so the code reported in the events is not
    /// supplied through this call.
    /// </summary>
    public interface IChannelListBridge : IChannelListBridgeStatus
    {
        void RequestChannelList();
    }


    /// <summary>
    /// Takes no arguments; the matching controller event is ChannelListSkipEvent.
    /// </summary>
    public delegate void ChannelListSkipDelegate();
    public delegate void HideInitialSplashDelegate();


    /// <summary>
    /// Identifies the channel by an int, while most channel notifications in this file use string
    /// IDs.
    /// </summary>
    public delegate void ActivateChannelDelegate(int id);

    public delegate void CaptureScreenShotRequestDelegate();
    /// <summary>
    /// The result of a composite would have to come back separately, since this delegate returns
    /// void; the controller's NotifyTextureCompositeSuccess and Failure calls take an original
    /// texture and a new path or error.
    /// </summary>
    public delegate void CompositeScreenShotRequestDelegate(string atPath, string framePath, bool useFrameDimensions);
    public delegate void DiagnosticsReportRequestDelegate();
    /// <summary>
    /// Both arguments are free-form strings; this contract sets no rules on their format.
    /// </summary>
    public delegate void AnalyticsLogRequestDelegate(string eventName, string message);

    /// <summary>
    /// Two directions in one contract: the events are raised toward app code when the page asks for
    /// something, and the Notify methods are called by app code to report stage changes to the
    /// page.
    /// </summary>
    public interface IARPCoherentController
    {
        event DocumentReadyDelegate                DocumentReadyEvent;
        event PreloadPageLoadedDelegate            PreloadPageLoadedEvent; // server-side has made changes to the page (ip, channel count, file listings)
        event HideInitialSplashDelegate            HideInitialSplashEvent; // preloader.js has requested that the splash be hidden to reveal the ui underneath
        event PreloadPageLockRequestDelegate       PreloadPageLockRequestEvent; // lock the file system
        event PreloadPageUnlockRequestDelegate     PreloadPageUnlockRequestEvent; // make sure the lock is released
        event PageDataDownloadCancelRequestDelegate PageDataDownloadCancelRequestEvent;
        event LandingPageLoadedDelegate            LandingPageLoadedEvent;
        event CaptureScreenShotRequestDelegate     CaptureScreenShotRequestEvent;
        event SaveScreenShotToCameraRollRequestDelegate SaveScreenShotToCameraRollRequestEvent;
        event CompositeScreenShotRequestDelegate   CompositeScreenShotRequestEvent;
        event ActivateChannelDelegate              ActivateChannelRequestEvent;
        event ChannelListSkipDelegate              ChannelListSkipEvent; // user has skipped downloading all channels from the URL provided in the PreloadInfo
        event SceneUILoadedDelegate                SceneUILoadedEvent; // a pageload was successful, and also had arpui attributes
        event SystemAlertRequestDelegate           SystemAlertRequestEvent;
        event SystemChoiceDialogRequestDelegate    SystemChoiceDialogRequestEvent;
        event ShareContentRequestDelegate          ShareContentRequestEvent;
        event DiagnosticsReportRequestDelegate     DiagnosticsReportRequestEvent;
        event RemoveGalleryItemsDelegate           RemoveGalleryItemsEvent;
        event RemoveGalleryItemDelegate            RemoveGalleryItemEvent;
        event SavePhotoToGalleryDelegate           SavePhotoToGalleryEvent;
        event OpenUrlRequestDelegate               OpenUrlRequestEvent;
        event AnalyticsLogRequestDelegate          AnalyticsLogRequestEvent;

        /// <summary>
        /// Settable, unlike most state here, so callers can show or hide the primary view directly.
        /// </summary>
        bool PrimaryViewVisible { get; set; }

        /// <summary>
        /// The lower-level bridge used for content events, game, input, viewer and sync state, and
        /// overlays.
        /// </summary>
        IARPCoherentBridge WebBridge { get; }
        
        /// <summary>
        /// Only the last requested page is exposed; no history is kept through this interface.
        /// </summary>
        string LastRequestedPage { get; }

        /// <summary>
        /// The three Load/Unload pairs cover the page, the ARP UI and the channel UI. Each unload
        /// method takes no argument, so each kind has at most one current item per controller.
        /// </summary>
        void LoadPage   (string url);
        void UnloadPage ();
        /// <summary>
        /// exclusive defaults to true when omitted; the same notion appears as IsExclusive on
        /// IContentConfig_SceneUI.
        /// </summary>
        void LoadARPUI (string url, string name, bool exclusive=true);
        void UnloadARPUI();
        void LoadChannelUI(string url);
        void UnloadChannelUI();

        bool IsLoading { get; }
        /// <summary>
        /// Unlike IsLoading, this asks about one specific url, so a caller can tell whether its own
        /// page is the one in flight.
        /// </summary>
        bool IsLoadingPage(string url);
        bool IsLoadingChannelUI { get; }
        bool HasLoadedPage { get; }

        /// <summary>
        /// The page ready and lock events carry the comment "preload", so this setter names the
        /// page those events come from.
        /// </summary>
        void SetPreloaderPageURL(string url);
        void NotifyUnlockCodeChanged(string unlockCode);

        /// <summary>
        /// Page request stages. Success reports downloadRequired, which tells whether the separate
        /// download stage below follows.
        /// </summary>
        void NotifyPageRequestProcessStarted();
        void NotifyPageRequestProcessProgress(float progress);
        void NotifyPageRequestProcessSuccess(bool downloadRequired);
        void NotifyPageRequestProcessFailed(string error);
        
        /// <summary>
        /// The download stage has the same started, progress, success and failed shape as the
        /// request stage, but its success takes no flag.
        /// </summary>
        void NotifyPageDownloadProcessStarted();
        void NotifyPageDownloadProcessProgress(float progress);
        void NotifyPageDownloadProcessSuccess();
        void NotifyPageDownloadProcessFailed(string error);

        /// <summary>
        /// Pairs with RequestReturnToLandingPage, which takes no URL, so the URL set here is the
        /// one a return would use.
        /// </summary>
        void SetLandingPageURL(string url);
        void RequestReturnToLandingPage();
        
        
        /// <summary>
        /// Channel-list stages. Failure takes the enum ChannelListRequestErrorType rather than a
        /// string, unlike the other failure notifications.
        /// </summary>
        void NotifyChannelListRequestStarted();
        void NotifyChannelListRequestProgress(float percentage);
        void NotifyChannelListRequestCompleted();
        void NotifyChannelListRequestFailure(belmevel.Internal.ChannelListRequestErrorType errorCode);
        
        
        void NotifyChannelDownloadStarted(string channelID);
        /// <summary>
        /// Progress also carries byteSize as an int, so a page can show an amount as well as a
        /// percentage.
        /// </summary>
        void NotifyChannelDownloadProgress(string channelID, float percentage, int byteSize);
        void NotifyChannelDownloadCompleted(string channelID);
        void NotifyChannelDownloadFailure(string channelID, string error);
        /// <summary>
        /// skipState is a plain int; its values are not defined in this file.
        /// </summary>
        void NotifyCanSkipChannelDownload(string channelID, int skipState);


        /// <summary>
        /// Load and unload each have four stages keyed by channel ID. NotifyLastLoadedChannelID
        /// stands apart from them.
        /// </summary>
        void NotifyChannelLoadStarted(string channelID);
        void NotifyChannelLoadProgress(string channelID, float percentage);
        void NotifyChannelLoadCompleted(string channelID);
        void NotifyChannelLoadFailed(string channelID, string error);
        void NotifyChannelUnloadStarted(string channelID);
        void NotifyChannelUnloadProgress(string channelID, float percentage);
        void NotifyChannelUnloadCompleted(string channelID);
        void NotifyChannelUnloadFailed(string channelID, string error);
        void NotifyLastLoadedChannelID(string channelID);


        /// <summary>
        /// ARP stages. Cancelled has its own call here, while ARPLoadFailedDelegate on the sequence
        /// side folds cancellation into failure through its cancelled flag.
        /// </summary>
        void NotifyARPLoadStarted(string ID);
        void NotifyARPLoadProgress(string ID, float percentage);
        void NotifyARPLoadCompleted(string ID);
        void NotifyARPLoadCancelled(string ID);
        void NotifyARPLoadFailed(string ID, string error);
        void NotifyARPUnloadStarted(string ID);
        void NotifyARPUnloadProgress(string ID, float percentage);
        void NotifyARPUnloadCompleted(string ID);
        void NotifyARPUnloadFailed(string ID, string error);
        /// <summary>
        /// Ready, shown and hidden are reported apart from loading, so an ARP can be loaded yet
        /// hidden.
        /// </summary>
        void NotifyARPReady(string ID);
        void NotifyARPShown(string ID);
        void NotifyARPHidden(string ID);
        
        
        /// <summary>
        /// Screenshot results come back by URL; the camera-roll failure keeps the url so the page
        /// knows which save failed.
        /// </summary>
        void NotifyScreenshotCaptured(string url);
        void NotifyScreenshotFailed(string error);
        void NotifyScreenshotSavedToCameraRoll(string url);
        void NotifyScreenshotSaveToCameraRollFailed(string url, string error);


        void NotifyTextureCompositeSuccess(string origTex, string newTexPath);
        void NotifyTextureCompositeFailure(string origTex, string error);
        /// <summary>
        /// A gallery save succeeds with a JSON description of the item but fails with only its
        /// path.
        /// </summary>
        void NotifyGallerySaveSuccess(string itemJSON);
        void NotifyGallerySaveFailed(string itemPath, string error);


        void NotifySplashTexURL(string url);
        /// <summary>
        /// The int tag lets a response be matched to the alert that asked for it.
        /// </summary>
        void NotifySystemAlertResponse(int tag, string responseMsg);
        void ConsoleLog(string msg);

        bool DocumentReady { get; }
        /// <summary>
        /// The controller calls these settable delegates to pull data: the unlock code, and gallery
        /// items as JSON filtered by a collection name.
        /// </summary>
        GetUnlockCodeDelegate Callback_GetUnlockCode { get; set; }
        GetGalleryItemsJSONDelegate Callback_GetGalleryItems { get; set; }
    }

    
    public delegate void DocumentReadyDelegate();
    
    /// <summary>
    /// Pull-style: returns the code rather than pushing it, unlike NotifyUnlockCodeChanged.
    /// </summary>
    public delegate string GetUnlockCodeDelegate();
    public delegate string GetGalleryItemsJSONDelegate(string forCollection);
    
    /// <summary>
    /// Lower-level web bridge. Its two events bring content instructions and JS input status in,
    /// and its Notify methods push app state out.
    /// </summary>
    public interface IARPCoherentBridge
    {
        // Interaction Events
        event WebDelegate_ContentInstructionRequest ContentInstructionRequest;
        event WebDelegate_JSInputStatusUpdated      JSInputUpdated;

        void ShowOverlay    (string url);
        void HideOverlay    ();

        /// <summary>
        /// Extra values go through params object[], so their number and types are unchecked here.
        /// </summary>
        void NotifyContentEvent   (string fromContentName, string category, string eventName, params object[] parameters);
        void NotifyGameState     (GameState gameState);
        void NotifyInputState    (InputState inputState);
        /// <summary>
        /// Viewer state goes as a JSON string, while game, input and sync state go as typed values.
        /// </summary>
        void NotifyViewerState   (string viewerStateJSON);
        void NotifySyncState     (SyncState syncState);

        void NotifyBuildInfo     (BuildInfo buildInfo);
    }

    // --- To Interface Methods
    





    public interface IARPAppInfo
    {
        /// <summary>
        /// Reports which content platforms and versions this app build supports. The versions are
        /// IMajMinBuildInfo, whose minor number may be null and which offers both strict and loose
        /// comparison.
        /// </summary>
        bool CanHandlePlatform       (ContentPlatform platform);
        ContentPlatform GetPrimaryPlatform();
        IMajMinBuildInfo GetPrimaryARPVersion();
        int GetARPBuildNumber();
        IMajMinBuildInfo GetUnityVersion();
    }

    /// <summary>
    /// An in-flight ARP load: its manifest, the scene controller it produces, cancel state, and
    /// CancelLoad to stop it.
    /// </summary>
    public interface IARPLoadOp
    {
        IContentManifest    ContentManifest { get; }
        IARPSceneController Controller { get; }
        /// <summary>
        /// Cancelling and Cancelled are separate flags, so the state while a cancel is still
        /// underway can differ from the state once it has finished.
        /// </summary>
        bool                Cancelling { get; }
        bool                Cancelled { get; }

        void CancelLoad();
    }

    /// <summary>
    /// Adds nothing to ICompletionChecker; callers can only check whether the unload is done.
    /// </summary>
    public interface IARPUnloadOp : ICompletionChecker
    {
    }

    /// <summary>
    /// Both setters change the manifest in place after creation: where its files live and the name
    /// it is known by.
    /// </summary>
    public interface IARPManifest : IContentManifest
    {
        IARPManifestInfo VersionInfo { get; }

        void SetBaseDirectory(string toDir);
        void SetContentName(string contentName);
    }

    /// <summary>
    /// Name, version and platform of a packaged ARP. Only the name can be changed afterwards.
    /// </summary>
    public interface IARPManifestInfo
    {
        string          Name { get; }
        int             Version { get; }
        ContentPlatform Platform { get; }

        void SetName(string name);
    }

    /// <summary>
    /// Finishes like any completion checker and then exposes the manifest read from the unpacked
    /// files.
    /// </summary>
    public interface IARPUnpackOp : ICompletionChecker
    {
        IARPManifest UnpackedManifest { get; }
    }

    /// <summary>
    /// CanUseUserID is a nullable bool, so a config can leave it unset instead of choosing true or
    /// false.
    /// </summary>
    public interface IAnalyticsConfig
    {
        string  Provider { get; }
        string  Name { get; }
        string  APIKey { get; }
        string  ServerURL { get; }
        string  Token { get; }
        bool?   CanUseUserID { get; }
        IAnalyticsTrackChecklist Checklist { get; }
    }

    /// <summary>
    /// Tracking filter: either every identifier may be tracked, or it is checked through CanTrack,
    /// with KnownIncludedIDs listing the known ones.
    /// </summary>
    public interface IAnalyticsTrackChecklist
    {
        string[] KnownIncludedIDs { get; }
        bool     CanTrackAll { get; }

        bool CanTrack(string identifier);
    }

    /// <summary>
    /// Radius is nullable, so a pano config may leave it unset, unlike the other numeric settings.
    /// </summary>
    public interface IContentConfig_Pano : IContentConfig
    {
        string   PrimaryTexUrl { get; }
        PanoType PanoType { get; }
        float    ImageNorthBearing { get; }
        float    ImagePivot { get; }
        bool     UseCompass { get; }
        bool     ClampMovement { get; }
        bool     AutoPlay { get; }
        float    HorizontalDegrees { get; }
        float    VerticalRatio { get; }
        float?   Radius { get; }
    }

    public interface IContentConfig_SceneUI : IContentConfig
    {
        bool IsExclusive { get; }
    }

    /// <summary>
    /// Only the audio load op adds a member, the SceneAudioBehaviour it loads. The other load ops
    /// below are marker interfaces over the same three bases.
    /// </summary>
    public interface ILoadOp_Audio : System.Collections.IEnumerator, IContentLoadOp, ICompletionChecker
    {
        SceneAudioBehaviour AudioBhvr { get; }
    }

    public interface ILoadOp_Texture : System.Collections.IEnumerator, IContentLoadOp, ICompletionChecker
    {
    }

    public interface ILoadOp_Web : System.Collections.IEnumerator, IContentLoadOp, ICompletionChecker
    {
    }

    public interface ILoadOp_SceneUI : System.Collections.IEnumerator, IContentLoadOp, ICompletionChecker
    {
    }

    public interface ILoadOp_ChannelUI : System.Collections.IEnumerator, IContentLoadOp, ICompletionChecker
    {
    }

    public interface ILoadOp_Pano : System.Collections.IEnumerator, IContentLoadOp, ICompletionChecker
    {
    }

    public interface ILoadOp_PanoHotspot : System.Collections.IEnumerator, IContentLoadOp, ICompletionChecker
    {
    }

    /// <summary>
    /// Does not extend ISceneContentInteraction, unlike the texture interaction below.
    /// </summary>
    public interface ISceneContentInteraction_Pano
    {   
        void ShowPano();
        void HidePano();
        void SetGyroMode();
        void SetDragMode();
        /// <summary>
        /// VR mode takes an explicit state, while gyro and drag mode are selected by separate calls
        /// with no arguments.
        /// </summary>
        void SetVRModeState(bool toState);
    }

    public interface ISceneContentInteraction_Texture : ISceneContentInteraction
    {
        Texture Tex { get; }
    }

    public interface ISceneContentInteraction_SceneUI
    {
    }

    public interface ISceneContentInteraction_Web
    {
        string DefaultUrl { get; }
        /// <summary>
        /// Opens a URL outside the app rather than in the web content this interaction wraps.
        /// </summary>
        void OpenURLExternally(string url);
    }

    public interface ISceneContentLoadable
    {
        /// <summary>
        /// Load takes the general IContentConfig, so each implementation must check that it
        /// received the config subtype it expects.
        /// </summary>
        void Load(IContentConfig config);
        void Unload();
    }

    /// <summary>
    /// Raises the same eight ARP load and unload events as IChannelSequenceStatus, alongside what
    /// is loaded and the current progress.
    /// </summary>
    public interface ISceneContentLoader
    {
        event ARPLoadStartedDelegate        ARPLoadStartedEvent;
        event ARPLoadProgressDelegate       ARPLoadProgressEvent;
        event ARPLoadedDelegate             ARPLoadedEvent;
        event ARPLoadFailedDelegate         ARPLoadFailedEvent;

        event ARPUnloadStartedDelegate      ARPUnloadStartedEvent;
        event ARPUnloadProgressDelegate     ARPUnloadProgressEvent;
        event ARPUnloadedDelegate           ARPUnloadedEvent;
        event ARPUnloadFailedDelegate       ARPUnloadFailedEvent;

        IARPSceneController LoadedController { get; }
        IARPScenePlayer     LoadedPlayer { get; }
        IContentManifest    CurrentManifest { get; }

        bool  IsLoading { get; }
        bool  IsUnloading { get; }
        float LoadProgress { get; }
        float UnloadProgress { get; }
    }

    public interface ISceneContent_ChannelUI : ISceneContent
    {
        string Url { get; }
    }

    public interface ISceneContent_SceneUI : ISceneContent
    {
        string             Url { get; }
        /// <summary>
        /// Scene UI content exposes its own web bridge, while channel UI content exposes only its
        /// Url.
        /// </summary>
        IARPCoherentBridge WebBridge { get; }
    }

    /// <summary>
    /// Read-only viewer manager state: lifecycle events, the current viewer and whether a switch is
    /// underway.
    /// </summary>
    public interface ISceneViewerManagerStatus
    {
        event SceneViewerCreated       ViewerCreatedEvent;
        event SceneViewerWillDestroy   ViewerWillDestroyEvent;
        event SceneViewerDestroyed     ViewerDestroyedEvent;
        event SceneViewerSwitched      ViewerSwitchedEvent;
        event SceneViewerSwitchFailed  ViewerSwitchFailedEvent;

        ISceneViewer CurrentViewer { get; }
        bool         IsSwitchingViewer { get; }
    }

    public interface ISceneViewerManager : ISceneViewerManagerStatus
    {
        /// <summary>
        /// Commands return bool, which tells whether the request was accepted.
        /// </summary>
        bool SwitchAndLoadViewer    (IViewConfig forConfig);
        bool UnloadCurrentViewer    ();

        /// <summary>
        /// Independent viewers are created and unloaded apart from the current one and have their
        /// own unload-all call.
        /// </summary>
        ISceneViewer CreateIndependentViewer    (IViewConfig forConfig);
        bool         UnloadIndependentViewer    (ISceneViewer viewer);
        bool         UnloadAllIndependentViewers();
    }

    public interface IJSONStringGenerator
    {
        /// <summary>
        /// A flag beside the getter, so a caller can skip rebuilding JSON when nothing has changed.
        /// </summary>
        bool JSONStringUpdated { get; }
        string GetJSONString();
    }






    /// <summary>
    /// Operation-level delegates pass the IChannelDownloadOp first, so one handler can serve
    /// several operations. dlStatus is an int status code.
    /// </summary>
    public delegate void ChannelDownloadStarted  (IChannelDownloadOp op, belmevel.Internal.IChannelCacheInfo channel);
    public delegate void ChannelDownloaded       (IChannelDownloadOp op, belmevel.Internal.IChannelCacheInfo channel, int dlStatus);
    public delegate void ChannelDownloadFailed   (IChannelDownloadOp op, belmevel.Internal.IChannelCacheInfo channel, string error);
    public delegate void ElementDownloadStarted  (IChannelDownloadOp op, belmevel.Internal.ISceneCacheInfo element);
    public delegate void ElementDownloaded       (IChannelDownloadOp op, belmevel.Internal.ISceneCacheInfo element, int dlStatus);
    public delegate void ElementDownloadFailed   (IChannelDownloadOp op, belmevel.Internal.ISceneCacheInfo element, string error);

    /// <summary>
    /// Manager-level delegates drop the operation and pass only the channel, plus the element for
    /// element events.
    /// </summary>
    public delegate void ChannelSyncStartedDelegate    (belmevel.Internal.IChannelCacheInfo channel);
    public delegate void ChannelSyncProgressDelegate   (belmevel.Internal.IChannelCacheInfo channel, float progress);
    public delegate void ChannelSyncCompletedDelegate  (belmevel.Internal.IChannelCacheInfo channel);
    public delegate void ChannelSyncFailedDelegate     (belmevel.Internal.IChannelCacheInfo channel, string error);
    public delegate void ChannelSyncCancelledDelegate  (belmevel.Internal.IChannelCacheInfo channel);

    public delegate void ChannelObjectDownloadStartedDelegate   (belmevel.Internal.IChannelCacheInfo channel);
    public delegate void ChannelObjectDownloadCompletedDelegate (belmevel.Internal.IChannelCacheInfo channel, int dlStatus);
    public delegate void ChannelObjectDownloadFailedDelegate    (belmevel.Internal.IChannelCacheInfo channel, string error);

    public delegate void ChannelElementDownloadStartedDelegate   (belmevel.Internal.IChannelCacheInfo channel, belmevel.Internal.ISceneCacheInfo element);
    public delegate void ChannelElementDownloadCompletedDelegate (belmevel.Internal.IChannelCacheInfo channel, belmevel.Internal.ISceneCacheInfo element, int dlStatus);
    public delegate void ChannelElementDownloadFailedDelegate    (belmevel.Internal.IChannelCacheInfo channel, belmevel.Internal.ISceneCacheInfo element, string error);


    /// <summary>
    /// Read-only manager view: sync, channel-object and element events, plus counts and progress
    /// per channel and overall.
    /// </summary>
    public interface IChannelDownloadManagerStatus
    {
        event ChannelSyncStartedDelegate          ChannelSyncStartedEvent;
        event ChannelSyncProgressDelegate         ChannelSyncProgressEvent;
        event ChannelSyncCompletedDelegate        ChannelSyncCompletedEvent;
        event ChannelSyncFailedDelegate           ChannelSyncFailedEvent;
        event ChannelSyncCancelledDelegate        ChannelSyncCancelledEvent;

        event ChannelObjectDownloadStartedDelegate     ChannelObjectDownloadStartedEvent;
        event ChannelObjectDownloadCompletedDelegate   ChannelObjectDownloadCompletedEvent;
        event ChannelObjectDownloadFailedDelegate      ChannelObjectDownloadFailedEvent;

        event ChannelElementDownloadStartedDelegate    ChannelElementDownloadStartedEvent;
        event ChannelElementDownloadCompletedDelegate  ChannelElementDownloadCompletedEvent;
        event ChannelElementDownloadFailedDelegate     ChannelElementDownloadFailedEvent;

        int NumDownloadingChannels { get; }
        bool IsDownloadingChannel(string channelID);
        float GetChannelDownloadProgress(string channelID);
        float GetOverallChannelDownloadProgress();
    }

    public interface IChannelDownloadManager : IChannelDownloadManagerStatus
    {
        /// <summary>
        /// Starting needs both the channel's cache info and an ISyncUtil, and returns bool to tell
        /// whether it started.
        /// </summary>
        bool StartDownloadingChannelRequest    (belmevel.Internal.IChannelCacheInfo channel, belmevel.Internal.ISyncUtil syncUtil);
        bool CancelChannelDownload             (string channelID);
        bool CancelAllChannelDownloads();
    }


    /// <summary>
    /// A single download: its per-channel and per-element events, and the channel it works on.
    /// </summary>
    public interface IChannelDownloadOp
    {
        event ChannelDownloadStarted    ChannelDownloadStartedEvent;
        event ChannelDownloaded         ChannelDownloadedEvent;
        event ChannelDownloadFailed     ChannelDownloadFailedEvent;

        event ElementDownloadStarted    ElementDownloadStartedEvent;
        event ElementDownloaded         ElementDownloadedEvent;
        event ElementDownloadFailed     ElementDownloadFailedEvent;

        belmevel.Internal.IChannelCacheInfo ChannelInfo { get; }
    }



    /// <summary>
    /// A generic void delegate with five typed arguments.
    /// </summary>
    public delegate void CustomAction<T1,T2,T3,T4,T5>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);


    /// <summary>
    /// Load op for one channel, with both the database entry and the resulting loaded channel.
    /// </summary>
    public interface IChannelLoadOp
    {
        belmevel.Internal.IChannelDBEntry Channel { get; }
        ILoadedChannel            LoadedChannel { get; }
    }


    public interface IChannelUnloadOp
    {
        belmevel.Internal.IChannelDBEntry Channel { get; }
    }



    /// <summary>
    /// Managege Channel and ARP loading, unloading, switching, and building up lists of CoherentSceneControllers that can be tracked per frame.
    /// </summary>
    public interface IChannelSequenceManager : IChannelSequenceStatus
    {
        /// <summary>
        /// Each Start call returns bool to tell whether the request was accepted. An ARP is picked
        /// by name, and both unload calls take no argument, so they act on what is currently
        /// loaded.
        /// </summary>
        bool StartLoadingChannelRequest             (belmevel.Internal.IChannelDBEntry channel);
        bool StartLoadingARPContentsRequest         (string arpName);
        bool StartUnloadingARPContentsRequest();
        bool StartUnloadingChannelRequest();
    }

    /// <summary>
    /// Status side of the channel sequence: channel and ARP events, current state, current channel
    /// and player, progress values and the overlay flag.
    /// </summary>
    public interface IChannelSequenceStatus
    {
        event ChannelLoadedDelegate         ChannelLoadedEvent;
        event ChannelLoadStartedDelegate    ChannelLoadStartedEvent;
        event ChannelLoadProgressDelegate   ChannelLoadProgressEvent;
        event ChannelLoadFailedDelegate     ChannelLoadFailedEvent;

        event ChannelUnloadedDelegate       ChannelUnloadedEvent;
        event ChannelUnloadStartedDelegate  ChannelUnloadStartedEvent;
        event ChannelUnloadProgressDelegate ChannelUnloadProgressEvent;
        event ChannelUnloadFailedDelegate   ChannelUnloadFailedEvent;

        event ARPLoadStartedDelegate        ARPLoadStartedEvent;
        event ARPLoadProgressDelegate       ARPLoadProgressEvent;
        event ARPLoadedDelegate             ARPLoadedEvent;
        event ARPLoadFailedDelegate         ARPLoadFailedEvent;

        event ARPUnloadStartedDelegate      ARPUnloadStartedEvent;
        event ARPUnloadProgressDelegate     ARPUnloadProgressEvent;
        event ARPUnloadedDelegate           ARPUnloadedEvent;
        event ARPUnloadFailedDelegate       ARPUnloadFailedEvent;


        /// <summary>
        /// State is a ChannelSequenceState, where 0 is Unknown.
        /// </summary>
        ChannelSequenceState CurrentState { get; }
        belmevel.Internal.IChannelDBEntry  CurrentChannel { get; }
        ILoadedChannel  LoadedChannel { get; }
        IARPScenePlayer  LoadedARPPlayer { get; }
        
        /// <summary>
        /// Separate progress values for channel load, ARP load and ARP unload; there is no channel
        /// unload progress here.
        /// </summary>
        float  ChannelLoadProgress { get; }
        float  ARPLoadProgress { get; }
        float  ARPUnloadProgress { get; }

        /// <summary>
        /// Settable from the status side, unlike the rest of this interface.
        /// </summary>
        bool OverlayIsVisible { get; set; }
    }

    /// <summary>
    /// Callback methods for IChannelSequence that occurs before and after the unloading of an ARP Scene, in case you need to do something 
    /// specific to ARP Scene unloading before the process is complete, or after the ARP Scene is finished.
    /// 
    /// A channel unloads all of its data (including the Player Scene), so if youre trying to get anything (a component, a gameObject transform,
    /// IARTrackable), youre going to want to do so before the player scene is actually unloaded and cleaned up.
    /// </summary>
    public delegate void ARPLoadStartedDelegate(string id);
    /// <summary>
    /// Progress is a float per ARP id. Loaded also hands over the resulting IARPSceneController.
    /// </summary>
    public delegate void ARPLoadProgressDelegate(string id, float progress);
    public delegate void ARPLoadedDelegate(string id, IARPSceneController loadedController);
    /// <summary>
    /// Includes a cancelled flag, so handlers can tell a cancelled load from a real error.
    /// </summary>
    public delegate void ARPLoadFailedDelegate(string id, bool cancelled, string error);

    public delegate void ARPUnloadStartedDelegate(string id);
    public delegate void ARPUnloadProgressDelegate(string id, float progress);
    /// <summary>
    /// Unloaded and unload-failed carry only the id, with no controller.
    /// </summary>
    public delegate void ARPUnloadedDelegate(string id);
    public delegate void ARPUnloadFailedDelegate(string id, string error);

    /// <summary>
    /// Callback methods for IChannelSequence that occur before and after a Player Scene, in case you need to do something
    /// specific to player scene loading before the process is complete, or after the Player Scene is finished.
    /// 
    /// A channel should load ALL of its data (including the Player Scene), so if youre trying to get anything (a component, a gameObject transform,
    /// IARTrackable), youre going to want to do so after the player scene is loaded.
    /// </summary>
    public delegate void ChannelLoadStartedDelegate(belmevel.Internal.IChannelDBEntry channel);
    /// <summary>
    /// Progress and failure pass the database entry, but the loaded delegate below passes
    /// ILoadedChannel instead.
    /// </summary>
    public delegate void ChannelLoadProgressDelegate(belmevel.Internal.IChannelDBEntry channel, float progress);
    public delegate void ChannelLoadFailedDelegate(belmevel.Internal.IChannelDBEntry channel, string error);
    /// <summary>
    /// Takes the loaded channel rather than the database entry, giving handlers the result.
    /// </summary>
    public delegate void ChannelLoadedDelegate(ILoadedChannel loadedChannel);

    public delegate void ChannelUnloadStartedDelegate(belmevel.Internal.IChannelDBEntry channel);
    public delegate void ChannelUnloadProgressDelegate(belmevel.Internal.IChannelDBEntry channel, float progress);
    public delegate void ChannelUnloadFailedDelegate(belmevel.Internal.IChannelDBEntry channel, string error);
    /// <summary>
    /// Unload delegates all pass the database entry, since after unloading no loaded channel
    /// remains.
    /// </summary>
    public delegate void ChannelUnloadedDelegate(belmevel.Internal.IChannelDBEntry channel);


    /// States the manager can be in, primarily generated as a result of resolutions to events
    public enum ChannelSequenceState : int
    {
        /// <summary>
        /// Unknown is 0, the default value of this int enum.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// States follow the order in which a channel is loaded, an ARP is loaded and unloaded, and
        /// the channel is unloaded.
        /// </summary>
        LoadingChannel = 1,
        LoadedChannel = 2,
        LoadingARP = 3,
        LoadedARP = 4,
        UnloadingARP = 5,
        UnloadingChannel = 6,
    }
}
