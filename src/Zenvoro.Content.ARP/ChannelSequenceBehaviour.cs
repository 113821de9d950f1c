using belmevel;
using belmevel.Internal;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
    /// <summary>
    /// Drives one channel at a time through channel load, ARP load and unload, and channel unload.
    /// Work is stepped from Update, and the state is derived from which operations are present
    /// rather than stored.
    /// </summary>
    public class ChannelSequenceBehaviour : MonoBehaviour, IChannelSequenceStatus, IChannelSequenceManager
    {
        #region Inspector
        /// <summary>
        /// The viewer manager.
        /// </summary>
        public SceneViewerManager ViewerManager;

        /// <summary>
        /// The content loader.
        /// </summary>
        public SceneContentLoaderBehaviour SceneLoader;
        #endregion

        #region Events

        #region Channel Loading Events
        public event ChannelLoadedDelegate ChannelLoadedEvent;
        public event ChannelLoadStartedDelegate ChannelLoadStartedEvent;
        public event ChannelLoadProgressDelegate ChannelLoadProgressEvent;
        public event ChannelLoadFailedDelegate ChannelLoadFailedEvent;
        #endregion

        #region Channel Unloading Events
        public event ChannelUnloadedDelegate ChannelUnloadedEvent;
        public event ChannelUnloadStartedDelegate ChannelUnloadStartedEvent;
        public event ChannelUnloadProgressDelegate ChannelUnloadProgressEvent;
        public event ChannelUnloadFailedDelegate ChannelUnloadFailedEvent;
        #endregion

        #region AR Player Loading Events
        public event ARPLoadStartedDelegate ARPLoadStartedEvent;
        public event ARPLoadProgressDelegate ARPLoadProgressEvent;
        public event ARPLoadedDelegate ARPLoadedEvent;
        public event ARPLoadFailedDelegate ARPLoadFailedEvent;
        #endregion

        #region AR Player Unloading Events
        public event ARPUnloadStartedDelegate ARPUnloadStartedEvent;
        public event ARPUnloadProgressDelegate ARPUnloadProgressEvent;
        public event ARPUnloadedDelegate ARPUnloadedEvent;
        public event ARPUnloadFailedDelegate ARPUnloadFailedEvent;
        #endregion

        /// <summary>
        /// Raises the channel loaded event.
        /// </summary>
        /// <param name="loadedChannel">Loaded channel.</param>
        private void RaiseChannelLoadedEvent(ILoadedChannel loadedChannel)
        {
            // Raising with no subscribers would throw, so each raise checks for null first.
            if (ChannelLoadedEvent != null)
                ChannelLoadedEvent(loadedChannel);
        }

        /// <summary>
        /// Raises the channel load started event.
        /// </summary>
        /// <param name="channel">Channel.</param>
        private void RaiseChannelLoadStartedEvent(IChannelDBEntry channel)
        {
            if (ChannelLoadStartedEvent != null)
                ChannelLoadStartedEvent(channel);
        }

        /// <summary>
        /// Raises the channel load progress event.
        /// </summary>
        /// <param name="channel">Channel.</param>
        /// <param name="progress">Progress.</param>
        private void RaiseChannelLoadProgressEvent(IChannelDBEntry channel, float progress)
        {
            if (ChannelLoadProgressEvent != null)
                ChannelLoadProgressEvent(channel, progress);
        }

        /// <summary>
        /// Raises the channel load failed event.
        /// </summary>
        /// <param name="channel">Channel.</param>
        /// <param name="error">Error.</param>
        private void RaiseChannelLoadFailedEvent(IChannelDBEntry channel, string error)
        {
            if (ChannelLoadFailedEvent != null)
                ChannelLoadFailedEvent(channel, error);
        }

        /// <summary>
        /// Raises the channel unloaded event.
        /// </summary>
        /// <param name="channel">Channel.</param>
        private void RaiseChannelUnloadedEvent(IChannelDBEntry channel)
        {
            if (ChannelUnloadedEvent != null)
                ChannelUnloadedEvent(channel);
        }

        /// <summary>
        /// Raises the channel unload started event.
        /// </summary>
        /// <param name="channel">Channel.</param>
        private void RaiseChannelUnloadStartedEvent(IChannelDBEntry channel)
        {
            if (ChannelUnloadStartedEvent != null)
                ChannelUnloadStartedEvent(channel);
        }

        /// <summary>
        /// Raises the channel unload progress event.
        /// </summary>
        /// <param name="channel">Channel.</param>
        /// <param name="progress">Progress.</param>
        private void RaiseChannelUnloadProgressEvent(IChannelDBEntry channel, float progress)
        {
            if (ChannelUnloadProgressEvent != null)
                ChannelUnloadProgressEvent(channel, progress);
        }

        /// <summary>
        /// Raises the channel unload failed event.
        /// </summary>
        /// <param name="channel">Channel.</param>
        /// <param name="error">Error.</param>
        private void RaiseChannelUnloadFailedEvent(IChannelDBEntry channel, string error)
        {
            if (ChannelUnloadFailedEvent != null)
                ChannelUnloadFailedEvent(channel, error);
        }

        /// <summary>
        /// Raises the ARP load started event.
        /// </summary>
        /// <param name="id">Identifier.</param>
        private void RaiseARPLoadStartedEvent(string id)
        {
            if (ARPLoadStartedEvent != null)
                ARPLoadStartedEvent(id);
        }

        /// <summary>
        /// Raises the ARP load progress event.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="progress">Progress.</param>
        private void RaiseARPLoadProgressEvent(string id, float progress)
        {
            if (ARPLoadProgressEvent != null)
                ARPLoadProgressEvent(id, progress);
        }

        /// <summary>
        /// Raises the ARP loaded event.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="loadedController">Loaded controller.</param>
        private void RaiseARPLoadedEvent(string id, IARPSceneController loadedController)
        {
            if (ARPLoadedEvent != null)
                ARPLoadedEvent(id, loadedController);
        }

        /// <summary>
        /// Raises the ARP load failed event.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="cancelled">If set to <c>true</c> cancelled.</param>
        /// <param name="error">Error.</param>
        private void RaiseARPLoadFailedEvent(string id, bool cancelled, string error)
        {
            if (ARPLoadFailedEvent != null)
                ARPLoadFailedEvent(id, cancelled, error);
        }

        /// <summary>
        /// Raises the ARP unload started event.
        /// </summary>
        /// <param name="id">Identifier.</param>
        private void RaiseARPUnloadStartedEvent(string id)
        {
            if (ARPUnloadStartedEvent != null)
                ARPUnloadStartedEvent(id);
        }

        /// <summary>
        /// Raises the ARP unload progress event.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="progress">Progress.</param>
        private void RaiseARPUnloadProgressEvent(string id, float progress)
        {
            if (ARPUnloadProgressEvent != null)
                ARPUnloadProgressEvent(id, progress);
        }
            
        /// <summary>
        /// Raises the ARP unloaded event.
        /// </summary>
        /// <param name="id">Identifier.</param>
        private void RaiseARPUnloadedEvent(string id)
        {
            if (ARPUnloadedEvent != null)
                ARPUnloadedEvent(id);
        }

        /// <summary>
        /// Raises the ARP unload failed event.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="error">Error.</param>
        private void RaiseARPUnloadFailedEvent(string id, string error)
        {
            if (ARPUnloadFailedEvent != null)
                ARPUnloadFailedEvent(id, error);
        }

        #endregion

        #region Loading/Unloading State

        /// <summary>
        /// Gets the Channel.
        /// </summary>
        /// <value>The channel.</value>
        public IChannelDBEntry CurrentChannel
        {
            get
            {
                // An in-flight load takes precedence over the channel already loaded.
                if (channelLoader != null)
                    return channelLoader.Channel;
                else if (loadedChannel != null)
                    return loadedChannel.ChannelEntry;
                return null;
            }
        }

        /// <summary>
        /// Gets the loaded channel.
        /// </summary>
        /// <value>The loaded channel.</value>
        public ILoadedChannel LoadedChannel
        {
            get
            {
                return loadedChannel;
            }
        }

        /// <summary>
        /// Gets the loaded ARP player.
        /// </summary>
        /// <value>The loaded ARP player.</value>
        public IARPScenePlayer LoadedARPPlayer
        {
            get
            {
                return SceneLoader != null ? SceneLoader.LoadedPlayer : null;
            }
        }

        /// <summary>
        /// Gets the channel load progress.
        /// </summary>
        /// <value>The load progress.</value>
        public float ChannelLoadProgress
        {
            get
            {
                // Reports 1 when a channel is loaded and no load is running, and 0 when neither
                // exists.
                if (channelLoader != null)
                    return channelLoader.Progress;
                else if (loadedChannel != null)
                    return 1.0f;
                return 0.0f;
            }
        }

        /// <summary>
        /// Gets the ARP load progress.
        /// </summary>
        /// <value>The ARP load progress.</value>
        public float ARPLoadProgress
        {
            get
            {
                return SceneLoader != null ? SceneLoader.LoadProgress : 0.0f;
            }
        }

        /// <summary>
        /// Gets the AR player unload progress.
        /// </summary>
        /// <value>The AR player unload progress.</value>
        public float ARPUnloadProgress
        {
            get
            {
                return SceneLoader != null ? SceneLoader.UnloadProgress : 0.0f;
            }
        }

        /// <summary>
        /// Gets the current state.
        /// </summary>
        /// <value>The current state.</value>
        public ChannelSequenceState CurrentState
        {
            // Order matters: a channel unload outranks everything, then the scene loader's ARP
            // states, then a loaded channel, then a channel load. Unknown means nothing is
            // loading, loaded or unloading.
            get
            {
                if (channelUnloader != null)
                {
                    return ChannelSequenceState.UnloadingChannel;
                }
                else if (SceneLoader != null)
                {
                    if (SceneLoader.IsUnloading)
                        return ChannelSequenceState.UnloadingARP;
                    else if (SceneLoader.IsLoading)
                        return ChannelSequenceState.LoadingARP;
                    else if (SceneLoader.LoadedPlayer != null)
                        return ChannelSequenceState.LoadedARP;
                }

                if (loadedChannel != null)
                {
                    return ChannelSequenceState.LoadedChannel;
                }
                else if (channelLoader != null)
                {
                    return ChannelSequenceState.LoadingChannel;
                }

                return ChannelSequenceState.Unknown;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Zenvoro.Content.ARP.ChannelSequenceBehaviour"/> overlay is visible.
        /// </summary>
        /// <value><c>true</c> if overlay is visible; otherwise, <c>false</c>.</value>
        public bool OverlayIsVisible
        {
            get
            {
                return overlayIsVisible;
            }

            set
            {
                if (overlayIsVisible != value)
                {
                    Debug.Log(string.Format("ChannelSequenceBehaviour.OverlayIsVisible({0})", value));
                    overlayIsVisible = value;
                    HandleOverlayVisibilityChanged();
                }
            }
        }

        /// <summary>
        /// Starts the loading channel request.
        /// </summary>
        /// <returns><c>true</c>, if loading channel request was acceptted, <c>false</c> otherwise.</returns>
        /// <param name="channel">Channel.</param>
        public bool StartLoadingChannelRequest(IChannelDBEntry channel)
        {
            bool ok = false;
            // Only the Unknown state accepts a new channel, so any loaded channel, ARP, or load or
            // unload in progress refuses the request.
            switch (CurrentState)
            {
                case ChannelSequenceState.Unknown:
                    ok = true;
                    break;
            }
            if (ok)
            {
                // Begin to load after channel closes
                if (loadedChannel != null)
                {
                    this.nextChannel = channel;
                }
                else {
                    StartLoadingChannel(channel);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts the loading ARP contents request.
        /// </summary>
        /// <returns><c>true</c>, if loading ARP content request was accepted, <c>false</c> otherwise.</returns>
        /// <param name="arpName">Arp name.</param>
        public bool StartLoadingARPContentsRequest(string arpName)
        {
            Debug.Log("ChannelSequenceBehaviour.StartLoadingARPContentsRequest: ".InRichColor(new Color(0, 1f, 0.2f)) + arpName);
            if (loadedChannel == null)
                return false;
            // Check that channel contains this ARP
            if (!HasARPNameInChannel(arpName))
                return false;
            // The request is refused during a channel unload, so an ARP cannot start loading into
            // a channel that is going away.
            if (SceneLoader == null)
                return false;
            if (channelUnloader != null)
                return false;
            // Passes on the manifest for the named ARP; the result is the scene loader's
            // acceptance.
            return SceneLoader.StartLoadingARPContentsRequest(loadedChannel.ManifestForARP(arpName));
        }

        public bool StartUnloadingARPContentsRequest()
        {
            Debug.Log("ChannelSequenceBehaviour.StartUnloadingARPContentsRequest: ".InRichColor(new Color(0, 1f, 0.2f)) );
            if (loadedChannel == null)
                return false;
            if (SceneLoader == null)
                return false;
            return SceneLoader.StartUnloadingARPContentsRequest();
        }

        public bool StartUnloadingChannelRequest()
        {
            Debug.Log("ChannelSequenceBehaviour.StartUnloadingChannelRequest: ".InRichColor(new Color(0, 1f, 0.2f)));
            // Refused while an unload is already running, when no channel is loaded, or while an
            // ARP is still loading. An already loaded ARP is unloaded first by
            // PumpChannelUnloader.
            if (channelUnloader != null)
                return false;
            if (loadedChannel == null)
                return false;
            if (SceneLoader.IsLoading)
                return false;
            StartUnloadingChannel();
            return true;
        }

        public bool CancelCurrentChannelLoad()
        {
            // Disposes the running load without raising the failed or loaded events.
            if (channelLoader != null)
            {
                channelLoader.Dispose();
                channelLoader = null;
                return true;
            }
            return false;
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// The channel loader.
        /// </summary>
        private ChannelLoadOp channelLoader;

        /// <summary>
        /// The channel unloader.
        /// </summary>
        private ChannelUnloadOp channelUnloader;

        /// <summary>
        /// The loaded channel.
        /// </summary>
        private ILoadedChannel loadedChannel;

        /// <summary>
        /// The next channel to load.
        /// </summary>
        private IChannelDBEntry nextChannel;

        /// <summary>
        /// Whether the overlay is visible.
        /// </summary>
        private bool overlayIsVisible;
        #endregion

        #region Messages

        /// <summary>
        /// Awake this instance.
        /// </summary>
        void Awake()
        {
            // Creates a child loader when none was assigned, so SceneLoader is non-null after
            // Awake and the subscriptions below can rely on it.
            if (SceneLoader == null)
            {
                this.SceneLoader = new GameObject("SceneContentLoaderBehaviour").AddComponent<SceneContentLoaderBehaviour>();
                this.SceneLoader.transform.parent = this.transform;
            }

            // Subscribe to ARP load events
            SceneLoader.ARPLoadStartedEvent += OnARPLoadStarted;
            SceneLoader.ARPLoadProgressEvent += OnARPLoadProgressEvent;
            SceneLoader.ARPLoadFailedEvent += OnARPLoadFailed;
            SceneLoader.ARPLoadedEvent += OnARPLoaded;

            // Subscribe to ARP unload events
            SceneLoader.ARPUnloadStartedEvent += OnARPUnloadStarted;
            SceneLoader.ARPUnloadProgressEvent += OnARPUnloadProgressEvent;
            SceneLoader.ARPUnloadedEvent += OnARPUnloaded;
            SceneLoader.ARPUnloadFailedEvent += OnARPUnloadFailed;

            // Subscribe to viewer events
            if (ViewerManager != null)
            {
                ViewerManager.ViewerSwitchedEvent += OnViewerSwitchedEvent;
                ViewerManager.ViewerSwitchFailedEvent += OnViewerSwitchFailedEvent;
            }
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        void Update()
        {
            // === Loading
            if (channelLoader != null)
            {
                PumpChannelLoader();
            }


            // === Unloading
            if (channelUnloader != null)
            {
                PumpChannelUnloader();
            }

            // === Dormant waiting
            if (nextChannel != null)
            {
                // Starting the queued channel has priority; otherwise a loaded channel with no
                // unload running gets an unload request so the queue can drain.
                if (ShouldStartLoadingNextChannel())
                {
                    var channel = this.nextChannel;
                    this.nextChannel = null;
                    this.StartLoadingChannel(channel);
                }
                else if (loadedChannel != null && channelUnloader == null)
                {
                    this.StartUnloadingChannelRequest();
                }
            }
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Pumps the channel loader.
        /// </summary>
        void PumpChannelLoader()
        {
            // Steps the load one MoveNext per frame; progress is raised only on frames where the
            // load is still running.
            if (!channelLoader.IsDone)
            {
                channelLoader.MoveNext();
                if (channelLoader.IsDone)
                {
                    if (String.IsNullOrEmpty(channelLoader.Error))
                    {
                        Debug.Log("Finished loading channel.");
                        this.loadedChannel = channelLoader.LoadedChannel;

                        // Setup and show viewer
                        if (ViewerManager != null)
                        {
                            // Only the first view config is loaded. A null or empty list leaves
                            // the viewer untouched.
                            var configs = this.loadedChannel.ChannelManifest.GetAllViewConfigs();
                            if (configs != null && configs.Length > 0)
                            {
                                ViewerManager.SwitchAndLoadViewer(configs[0]);
                            }
                        }
                        // Show Overlay
                        this.OverlayIsVisible = true;
                        this.RaiseChannelLoadedEvent(this.loadedChannel);
                    }
                    else
                    {
                        Debug.LogError("Failed to load channel:\n" + channelLoader.Error);
                        this.RaiseChannelLoadFailedEvent(channelLoader.Channel, channelLoader.Error);
                    }
                    // Cleared on both success and failure; after a failure no channel is loaded
                    // and the state returns to Unknown.
                    channelLoader = null;
                }
                else
                {
                    this.RaiseChannelLoadProgressEvent(channelLoader.Channel, channelLoader.Progress);
                }
            }
        }

        /// <summary>
        /// Pumps the channel unloader.
        /// </summary>
        void PumpChannelUnloader()
        {
            // A channel unload stalls while an ARP player is still loaded. It first asks the scene
            // loader to unload the ARP, once, and only steps the unloader after the player is
            // gone. Progress events keep firing during the wait.
            if (!channelUnloader.IsDone)
            {
                if (SceneLoader.LoadedPlayer != null)
                {
                    if (!SceneLoader.IsUnloading)
                        SceneLoader.StartUnloadingARPContentsRequest();
                }
                else {
                    channelUnloader.MoveNext();
                }

                if (channelUnloader.IsDone)
                {
                    if (String.IsNullOrEmpty(channelUnloader.Error))
                    {
                        Debug.Log("Finished unloading channel.");
                        // Cleared before hiding the overlay and resetting viewers, so the state is
                        // no longer LoadedChannel when viewer events fire.
                        this.loadedChannel = null;

                        // Hide Overlay
                        this.OverlayIsVisible = false;

                        // Unload viewer and set to default empty one
                        if (ViewerManager != null)
                        {
                            // First unload any independent viewers
                            ViewerManager.UnloadAllIndependentViewers();
                            // Now reset to empty viewer
                            ViewerManager.ResetViewers(new DummyViewConfig("Empty", ViewType.Empty));
                        }

                        this.RaiseChannelUnloadedEvent(channelUnloader.Channel);
                    }
                    else
                    {
                        Debug.LogError("Failed to unload channel:\n" + channelUnloader.Error);
                        this.RaiseChannelUnloadFailedEvent(this.channelUnloader.Channel, this.channelUnloader.Error);
                    }
                    // Cleared on both success and failure, which ends the UnloadingChannel state.
                    channelUnloader = null;
                }
                else
                {
                    this.RaiseChannelUnloadProgressEvent(this.channelUnloader.Channel, this.channelUnloader.Progress);
                }
            }
        }

        /// <summary>
        /// Starts loading the specific channel.
        /// </summary>
        /// <param name="toLoad">To load.</param>
        private void StartLoadingChannel(IChannelDBEntry toLoad)
        {
            // A null channel starts nothing and raises no event.
            if(toLoad != null)
            {
                channelLoader = new ChannelLoadOp(toLoad, BelmevelResources.SharedInstance.SyncUtil, ARPAppHelper.CurrentAppInfo);
                this.RaiseChannelLoadStartedEvent(channelLoader.Channel);
            }
        }

        /// <summary>
        /// Starts the unloading currently loaded channel.
        /// </summary>
        private void StartUnloadingChannel()
        {
            // Callers make sure a channel is loaded before this runs.
            channelUnloader = new ChannelUnloadOp(this.loadedChannel);
            RaiseChannelUnloadStartedEvent(channelUnloader.Channel);
        }

        /// <summary>
        /// Determines whether current channel contains the given ARP.
        /// </summary>
        /// <returns><c>true</c> if channel has arp name; otherwise, <c>false</c>.</returns>
        /// <param name="arpName">Arp name.</param>
        private bool HasARPNameInChannel(string arpName)
        {
            if (loadedChannel == null)
                return false;
            var names = loadedChannel.ARPNames;
            if (names == null || names.Length == 0)
                return false;
            for (int i = 0; i < names.Length; i++)
            {
                // Exact, case-sensitive match on the name.
                if (names[i] == arpName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Handles overlay visibility changed.
        /// </summary>
        private void HandleOverlayVisibilityChanged()
        {
            // The overlay is only shown for a Vuforia viewer whose config gives a non-empty
            // overlay URL.
            string overlayURL = string.Empty;
            if (overlayIsVisible && ViewerManager != null && ViewerManager.CurrentViewer != null && ViewerManager.CurrentViewer.Config.Type == ViewType.Vuforia)
            {
                var vc = ViewerManager.CurrentViewer.Config as IViewConfig_Vuforia;
                overlayURL = vc.OverlayURL;
            }

            // When nothing can be shown, the field is forced back to false without calling the web
            // bridge, so the setter's change is quietly undone.
            if (overlayIsVisible && string.IsNullOrEmpty(overlayURL))
            {
                overlayIsVisible = false;
                return;
            }

            if (overlayIsVisible)
            {
                // Show overlay
                ARPCoherentControllerManager.SharedInstance.WebBridge.ShowOverlay(overlayURL);
            }
            else {
                // Hide overlay
                ARPCoherentControllerManager.SharedInstance.WebBridge.HideOverlay();
            }
        }

        /// <summary>
        /// Determines if we should start loading next channel.
        /// </summary>
        /// <returns><c>true</c> if this instance should start loading next channel; otherwise, <c>false</c>.</returns>
        private bool ShouldStartLoadingNextChannel()
        {
            // Only in-flight loads or unloads block the queued channel.
            if (nextChannel == null)
                return false;
            if (channelUnloader != null)
                return false;
            if (channelLoader != null)
                return false;
            return true;
        }
        #endregion

        #region Callbacks

        #region Channel Loading
        #endregion

        #region Channel Unloading
        #endregion

        #region Arp Loading Callbacks
        /// <summary>
        /// Raises the ARP load started event.
        /// </summary>
        /// <param name="id">Identifier.</param>
        private void OnARPLoadStarted(string id)
        {
            this.RaiseARPLoadStartedEvent(id);
        }

        /// <summary>
        /// Raises the ARP load progress event.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="progress">Progress.</param>
        private void OnARPLoadProgressEvent(string id, float progress)
        {
            this.RaiseARPLoadProgressEvent(id, progress);
        }

        /// <summary>
        /// Raises the ARP loaded event.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="loadedController">Loaded controller.</param>
        private void OnARPLoaded(string id, IARPSceneController loadedController)
        {
            // Subscribe to loaded player events
            var player = loadedController.Player;
            if (player != null)
            {
                // Overlay visibility then follows the player's visibility for as long as the
                // player raises this event.
                player.VisibilityChangedEvent += OnPlayerVisibilityChangedEvent;
            }
            this.RaiseARPLoadedEvent(id, loadedController);
        }

        /// <summary>
        /// Raises the ARP load failed event.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="cancelled">If set to <c>true</c> cancelled.</param>
        /// <param name="error">Error.</param>
        private void OnARPLoadFailed(String id, bool cancelled, string error)
        {
            this.RaiseARPLoadFailedEvent(id, cancelled, error);
        }
        #endregion

        #region Arp Unloading Callbacks
        /// <summary>
        /// Raises the ARP unload started event.
        /// </summary>
        /// <param name="id">Identifier.</param>
        private void OnARPUnloadStarted(string id)
        {
            this.RaiseARPUnloadStartedEvent(id);
        }

        /// <summary>
        /// Raises the ARP unload progress event.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="progress">Progress.</param>
        private void OnARPUnloadProgressEvent(string id, float progress)
        {
            this.RaiseARPUnloadProgressEvent(id, progress);
        }

        /// <summary>
        /// Raises the ARP unloaded event.
        /// </summary>
        /// <param name="id">Identifier.</param>
        private void OnARPUnloaded(string id)
        {
            // Unhide overlay
            this.OverlayIsVisible = true;
            this.RaiseARPUnloadedEvent(id);
        }

        /// <summary>
        /// Raises the ARP unload failed event.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="error">Error.</param>
        private void OnARPUnloadFailed(string id, string error)
        {
            this.RaiseARPUnloadFailedEvent(id, error);
        }
        #endregion

        #region Player Events
        private void OnPlayerShutdownRequestedEvent()
        {
            StartUnloadingARPContentsRequest();
        }

        private void OnPlayerVisibilityChangedEvent(IARPScenePlayer player, bool playerIsVisible)
        {
            // Show overlay when player is hidden
            // Hide overlay when player is shown
            this.OverlayIsVisible = !playerIsVisible;
        }
        #endregion

        #region Viewer Events
        private void OnViewerSwitchedEvent(ISceneViewer viewer, bool newViewer)
        {
            // Only a newly created viewer needs the overlay re-evaluated.
            if (!newViewer)
                return;

            // Update overlay
            if (viewer != null)
            {
                // The overlay is wanted whenever no ARP player is loaded or the loaded player is
                // hidden. With a null viewer the previous field value is kept and re-applied
                // below.
                this.overlayIsVisible = SceneLoader.LoadedPlayer == null || !SceneLoader.LoadedPlayer.IsShown;
            }
                
            // Setting OverlayIsVisible(false) uses value of 'overlayIsVisible" to determine whether we are
            // turning off or on, so check its state before
            this.overlayIsVisible = !this.overlayIsVisible;
            this.OverlayIsVisible = !this.overlayIsVisible;
        }

        private void OnViewerSwitchFailedEvent(ISceneViewer viewer, ViewerErrorCode error, string msg)
        {
            // There may have been an issue during loading the channel. Alert the user using
            // generic messaging? if we are still loading the channel
            if (this.CurrentState == ChannelSequenceState.LoadedChannel)
            {
                var message = string.Empty;
                string buttonTitle = null;
                // Assumes the failed viewer itself is not null.
                if (viewer.Config != null && viewer.Config.Type == ViewType.Vuforia)
                {
                    message = "The AR camera can't be configured at this time.";
                }
                else {
                    message = "The content viewer can't be configured at this time.";
                }

                switch (error)
                {
                case ViewerErrorCode.Init_ViewerNotSupported:
                    message += "\nThis viewer cannot be used at this time, please contact the application developer.";
                    break;
                case ViewerErrorCode.Init_HardwareNotSupported:
                    message += "\nThis device hardware is not supported.";
                    break;
                case ViewerErrorCode.Init_CameraAccessDenied:
                    message += "\nCamera access is denied, please allow access from your privacy camera settings.";
                    break;
                case ViewerErrorCode.Init_LicenceKeyInvalid:
                case ViewerErrorCode.Init_LicenceKeyMissing:
                    message += "\nThere is a licensing issue, please contact the application developer.";
                    break;
                case ViewerErrorCode.Init_NetworkNotFound:
                    message += "\nUnable to reach the internet. Please check you have connectivity and retry, or contact the application developer.";
                    break;
                case ViewerErrorCode.Load_NoConfigProvided:
                case ViewerErrorCode.Load_InvalidConfig:
                case ViewerErrorCode.Load_ContentNotSupported:
                case ViewerErrorCode.Load_ContentInvalid:
                case ViewerErrorCode.Load_NoContentFound:
                    message += "\nThere appears to be a configuration issue. Please try again later, or contact the application developer.";
                    break;
                default:
                    message += "\nAn unknown error has occurred. Re-install the application, or contact the application developer.";
                    break;
                }

                if (string.IsNullOrEmpty(buttonTitle))
                    buttonTitle = "OK";

                // Dismissing the dialog asks for the channel to be unloaded. That request is
                // refused if an unload is already running or an ARP is still loading.
                ARPAlertBridgeManager.SharedInstance.OpenDialog(123, "Error", message, buttonTitle, new ARPAlertDismissedDelegate(
                    (int cb_tag, String cb_msg) =>
                    {
                        StartUnloadingChannelRequest();
                    }
                ));
            }
        }
        #endregion
        #endregion
    }
}
