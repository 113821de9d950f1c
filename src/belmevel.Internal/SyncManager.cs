/*
 * Stands between callers and two collaborators, a channel list bridge and a channel download
 * manager, both set through properties. The Start and Cancel methods call into them and return
 * false when the collaborator is missing. Each collaborator event is re-raised from a matching
 * event here by a private handler that passes its arguments on unchanged. Through ISyncManager,
 * callers see the collaborators only as their status interfaces.
 */
using Zenvoro.Content.ARP;

namespace belmevel.Internal
{
    /// <summary>
    /// The way to the channel list request and the channel downloads: starts them on the bridge and the
    /// download manager it is given, and passes their events on.
    /// </summary>
    public class SyncManager : ISyncManager
    {
        /// <summary>
        /// Either collaborator may be null; every Start and Cancel method checks before using it.
        /// </summary>
        private IChannelDownloadManager channelDownloadManager;
        private IChannelListBridge channelListBridge;

        /// <summary>
        /// Subscribers get exactly what the collaborators raised; nothing here filters, reorders or
        /// adds to the events.
        /// </summary>
        public event SyncManagerChannelListRequestStartedDelegate ChannelListRequestStartedEvent;
        public event SyncManagerChannelListRequestProgressDelegate ChannelListRequestProgressEvent;
        public event SyncManagerChannelListRequestCompletedDelegate ChannelListRequestCompletedEvent;
        public event SyncManagerChannelSyncStartedDelegate ChannelSyncStartedEvent;
        public event SyncManagerChannelSyncProgressDelegate ChannelSyncProgressEvent;
        public event SyncManagerChannelSyncCompletedDelegate ChannelSyncCompletedEvent;
        public event SyncManagerChannelSyncFailedDelegate ChannelSyncFailedEvent;
        public event SyncManagerChannelSyncCancelledDelegate ChannelSyncCancelledEvent;
        public event SyncManagerChannelObjectDownloadStartedDelegate ChannelObjectDownloadStartedEvent;
        public event SyncManagerChannelObjectDownloadCompletedDelegate ChannelObjectDownloadCompletedEvent;
        public event SyncManagerChannelObjectDownloadFailedDelegate ChannelObjectDownloadFailedEvent;
        public event SyncManagerChannelElementDownloadStartedDelegate ChannelElementDownloadStartedEvent;
        public event SyncManagerChannelElementDownloadCompletedDelegate ChannelElementDownloadCompletedEvent;
        public event SyncManagerChannelElementDownloadFailedDelegate ChannelElementDownloadFailedEvent;

        public IChannelDownloadManager ChannelDownloader
        {
            get { return channelDownloadManager; }
            // Setting subscribes the forwarding handlers to all eleven events of the new manager;
            // a null value only stores null.
            set
            {
                channelDownloadManager = value;
                if (channelDownloadManager != null)
                {
                    channelDownloadManager.ChannelSyncStartedEvent += OnChannelSyncStarted;
                    channelDownloadManager.ChannelSyncProgressEvent += OnChannelSyncProgress;
                    channelDownloadManager.ChannelSyncCompletedEvent += OnChannelSyncCompleted;
                    channelDownloadManager.ChannelSyncFailedEvent += OnChannelSyncFailed;
                    channelDownloadManager.ChannelSyncCancelledEvent += OnChannelSyncCancelled;
                    channelDownloadManager.ChannelObjectDownloadStartedEvent += OnChannelObjectDownloadStarted;
                    channelDownloadManager.ChannelObjectDownloadCompletedEvent += OnChannelObjectDownloadCompleted;
                    channelDownloadManager.ChannelObjectDownloadFailedEvent += OnChannelObjectDownloadFailed;
                    channelDownloadManager.ChannelElementDownloadStartedEvent += OnChannelElementDownloadStarted;
                    channelDownloadManager.ChannelElementDownloadCompletedEvent += OnChannelElementDownloadCompleted;
                    channelDownloadManager.ChannelElementDownloadFailedEvent += OnChannelElementDownloadFailed;
                }
            }
        }

        public IChannelListBridge ChannelListReceiver
        {
            get { return channelListBridge; }
            // Setting subscribes to the bridge's three request events; the bridge's response event
            // is re-raised as ChannelListRequestCompletedEvent.
            set
            {
                channelListBridge = value;
                if (channelListBridge != null)
                {
                    channelListBridge.ChannelListRequestStartedEvent += OnChannelListRequestStarted;
                    channelListBridge.ChannelListRequestProgressEvent += OnChannelListRequestProgress;
                    channelListBridge.ChannelListResponseEvent += OnChannelListResponse;
                }
            }
        }

        /// <summary>
        /// These explicit implementations give ISyncManager users the same objects, typed as their
        /// status interfaces rather than the full ones.
        /// </summary>
        IChannelDownloadManagerStatus ISyncManager.ChannelDownloader
        {
            get { return channelDownloadManager; }
        }

        IChannelListBridgeStatus ISyncManager.ChannelListReceiver
        {
            get { return channelListBridge; }
        }

        // False while a request is under way.
        public bool StartChannelListRequest()
        {
            // This also returns false when no bridge is set. Otherwise the request is started and
            // true returned, and the result comes back as ChannelListRequestCompletedEvent when
            // the bridge raises its response.
            if (channelListBridge == null || channelListBridge.IsRequesting)
            {
                return false;
            }
            channelListBridge.RequestChannelList();
            return true;
        }

        // False while the channel is downloading.
        public bool StartDownloadingChannel(IChannelCacheInfo channel, ISyncUtil syncUtil)
        {
            // Returns false without a download manager; otherwise the manager's own answer is
            // returned as is.
            return channelDownloadManager != null && channelDownloadManager.StartDownloadingChannelRequest(channel, syncUtil);
        }

        public bool CancelAllChannelDownloads()
        {
            // Returns false without a manager; otherwise it returns whatever the manager reports
            // for the cancellation.
            return channelDownloadManager != null && channelDownloadManager.CancelAllChannelDownloads();
        }

        public bool CancelCurrentChannelDownload(string withID)
        {
            // withID is passed to the manager as the channel to cancel; returns false without a
            // manager.
            return channelDownloadManager != null && channelDownloadManager.CancelChannelDownload(withID);
        }

        /// <summary>
        /// Each handler below re-raises its collaborator's event only when something has
        /// subscribed, with the same arguments in the same order.
        /// </summary>
        private void OnChannelListRequestStarted(string unlockCode)
        {
            if (ChannelListRequestStartedEvent != null) { ChannelListRequestStartedEvent(unlockCode); }
        }
        private void OnChannelListRequestProgress(string unlockCode, float progress)
        {
            if (ChannelListRequestProgressEvent != null) { ChannelListRequestProgressEvent(unlockCode, progress); }
        }
        /// <summary>
        /// The bridge's response is surfaced under the name ChannelListRequestCompletedEvent, so
        /// subscribers here never see a separate response event.
        /// </summary>
        private void OnChannelListResponse(string unlockCode, IChannelListResponse response)
        {
            if (ChannelListRequestCompletedEvent != null) { ChannelListRequestCompletedEvent(unlockCode, response); }
        }
        private void OnChannelSyncStarted(IChannelCacheInfo channel)
        {
            if (ChannelSyncStartedEvent != null) { ChannelSyncStartedEvent(channel); }
        }
        private void OnChannelSyncProgress(IChannelCacheInfo channel, float progress)
        {
            if (ChannelSyncProgressEvent != null) { ChannelSyncProgressEvent(channel, progress); }
        }
        private void OnChannelSyncCompleted(IChannelCacheInfo channel)
        {
            if (ChannelSyncCompletedEvent != null) { ChannelSyncCompletedEvent(channel); }
        }
        private void OnChannelSyncFailed(IChannelCacheInfo channel, string error)
        {
            if (ChannelSyncFailedEvent != null) { ChannelSyncFailedEvent(channel, error); }
        }
        private void OnChannelSyncCancelled(IChannelCacheInfo channel)
        {
            if (ChannelSyncCancelledEvent != null) { ChannelSyncCancelledEvent(channel); }
        }
        private void OnChannelObjectDownloadStarted(IChannelCacheInfo channel)
        {
            if (ChannelObjectDownloadStartedEvent != null) { ChannelObjectDownloadStartedEvent(channel); }
        }
        /// <summary>
        /// dlStatus is an int passed through untouched; its values are the download manager's.
        /// </summary>
        private void OnChannelObjectDownloadCompleted(IChannelCacheInfo channel, int dlStatus)
        {
            if (ChannelObjectDownloadCompletedEvent != null) { ChannelObjectDownloadCompletedEvent(channel, dlStatus); }
        }
        private void OnChannelObjectDownloadFailed(IChannelCacheInfo channel, string error)
        {
            if (ChannelObjectDownloadFailedEvent != null) { ChannelObjectDownloadFailedEvent(channel, error); }
        }
        /// <summary>
        /// Element events add the ISceneCacheInfo of the element being downloaded alongside its
        /// channel.
        /// </summary>
        private void OnChannelElementDownloadStarted(IChannelCacheInfo channel, ISceneCacheInfo element)
        {
            if (ChannelElementDownloadStartedEvent != null) { ChannelElementDownloadStartedEvent(channel, element); }
        }
        private void OnChannelElementDownloadCompleted(IChannelCacheInfo channel, ISceneCacheInfo element, int dlStatus)
        {
            if (ChannelElementDownloadCompletedEvent != null) { ChannelElementDownloadCompletedEvent(channel, element, dlStatus); }
        }
        private void OnChannelElementDownloadFailed(IChannelCacheInfo channel, ISceneCacheInfo element, string error)
        {
            if (ChannelElementDownloadFailedEvent != null) { ChannelElementDownloadFailedEvent(channel, element, error); }
        }
    }
}
