/*
 * Event signatures and interfaces for syncing channels. ISyncManagerStatus only exposes events, so
 * listeners can subscribe to it without being able to start or cancel work; ISyncManager adds
 * those operations. The events cover three levels: the channel list request, the sync of a whole
 * channel, and object and element downloads within a channel.
 */
using Zenvoro.Content.ARP;

namespace belmevel.Internal
{
    /// <summary>
    /// List request delegates identify the request by its unlock code string rather than by channel
    /// info, and the completed delegate also passes the IChannelListResponse.
    /// </summary>
    public delegate void SyncManagerChannelListRequestStartedDelegate(
        string unlockCode
    );

    public delegate void SyncManagerChannelListRequestProgressDelegate(
        string unlockCode,
        float progress
    );

    public delegate void SyncManagerChannelListRequestCompletedDelegate(
        string unlockCode,
        IChannelListResponse response
    );

    public delegate void SyncManagerChannelSyncStartedDelegate(
        IChannelCacheInfo channel
    );

    public delegate void SyncManagerChannelSyncProgressDelegate(
        IChannelCacheInfo channel,
        float progress
    );

    public delegate void SyncManagerChannelSyncCompletedDelegate(
        IChannelCacheInfo channel
    );

    public delegate void SyncManagerChannelSyncFailedDelegate(
        IChannelCacheInfo channel,
        string error
    );

    public delegate void SyncManagerChannelSyncCancelledDelegate(
        IChannelCacheInfo channel
    );

    /// <summary>
    /// Object download events concern the channel as a whole, while element download events also
    /// name the ISceneCacheInfo involved; both kinds of completion report an integer dlStatus.
    /// </summary>
    public delegate void SyncManagerChannelObjectDownloadStartedDelegate(
        IChannelCacheInfo channel
    );

    public delegate void SyncManagerChannelObjectDownloadCompletedDelegate(
        IChannelCacheInfo channel,
        int dlStatus
    );

    public delegate void SyncManagerChannelObjectDownloadFailedDelegate(
        IChannelCacheInfo channel,
        string error
    );

    public delegate void SyncManagerChannelElementDownloadStartedDelegate(
        IChannelCacheInfo channel,
        ISceneCacheInfo element
    );

    public delegate void SyncManagerChannelElementDownloadCompletedDelegate(
        IChannelCacheInfo channel,
        ISceneCacheInfo element,
        int dlStatus
    );

    public delegate void SyncManagerChannelElementDownloadFailedDelegate(
        IChannelCacheInfo channel,
        ISceneCacheInfo element,
        string error
    );

    /// <summary>
    /// A channel sync has started, progress, completed, failed and cancelled events, and a failure
    /// carries an error string.
    /// </summary>
    public interface ISyncManagerStatus
    {
        event SyncManagerChannelListRequestStartedDelegate
            ChannelListRequestStartedEvent;
        event SyncManagerChannelListRequestProgressDelegate
            ChannelListRequestProgressEvent;
        event SyncManagerChannelListRequestCompletedDelegate
            ChannelListRequestCompletedEvent;
        event SyncManagerChannelSyncStartedDelegate
            ChannelSyncStartedEvent;
        event SyncManagerChannelSyncProgressDelegate
            ChannelSyncProgressEvent;
        event SyncManagerChannelSyncCompletedDelegate
            ChannelSyncCompletedEvent;
        event SyncManagerChannelSyncFailedDelegate
            ChannelSyncFailedEvent;
        event SyncManagerChannelSyncCancelledDelegate
            ChannelSyncCancelledEvent;
        event SyncManagerChannelObjectDownloadStartedDelegate
            ChannelObjectDownloadStartedEvent;
        event SyncManagerChannelObjectDownloadCompletedDelegate
            ChannelObjectDownloadCompletedEvent;
        event SyncManagerChannelObjectDownloadFailedDelegate
            ChannelObjectDownloadFailedEvent;
        event SyncManagerChannelElementDownloadStartedDelegate
            ChannelElementDownloadStartedEvent;
        event SyncManagerChannelElementDownloadCompletedDelegate
            ChannelElementDownloadCompletedEvent;
        event SyncManagerChannelElementDownloadFailedDelegate
            ChannelElementDownloadFailedEvent;
    }

    /// <summary>
    /// Also exposes the channel downloader and the list receiver, typed as their status interfaces.
    /// </summary>
    public interface ISyncManager : ISyncManagerStatus
    {
        IChannelDownloadManagerStatus ChannelDownloader { get; }
        IChannelListBridgeStatus ChannelListReceiver { get; }

        /// <summary>
        /// Returns a bool telling whether the request was started; its progress and result arrive
        /// through the list request events.
        /// </summary>
        bool StartChannelListRequest();

        /// <summary>
        /// The caller supplies the ISyncUtil for this download, which brings the database bridges
        /// it exposes.
        /// </summary>
        bool StartDownloadingChannel(
            IChannelCacheInfo channel,
            ISyncUtil syncUtil
        );

        bool CancelAllChannelDownloads();

        /// <summary>
        /// Identifies the download to cancel by its ID string and reports the outcome as a bool.
        /// </summary>
        bool CancelCurrentChannelDownload(string withID);
    }
}
