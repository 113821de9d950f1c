using Zenvoro.Content.ARP;

namespace belmevel.Internal
{
    /// <summary>
    /// Defines an interface for accessing all the common Controller instances used by Belmevel BelmevelCtxs.
    /// </summary>
    public interface IBelmevelSceneControllerStatuses
    {
        /// <summary>
        /// Gets the viewer manager.
        /// </summary>
        /// <value>The viewer manager.</value>
        ISceneViewerManagerStatus ViewerManager
            { get; }

        /// <summary>
        /// Gets the channel sequence manager.
        /// </summary>
        /// <value>The channel sequence manager.</value>
        IChannelSequenceStatus ChannelSequenceManager
            { get; }

        /// <summary>
        /// Gets the channel download manager.
        /// </summary>
        /// <value>The channel download manager.</value>
        IChannelDownloadManagerStatus ChannelDownloadManager
            { get; }
    }

    /// <summary>
    /// Defines an interface for accessing all the common Controller instances used by Belmevel BelmevelCtxs.
    /// </summary>
    public interface IBelmevelSceneControllers : IBelmevelSceneControllerStatuses
    {
        /// <summary>
        /// Gets the viewer manager.
        /// </summary>
        /// <value>The viewer manager.</value>
        new ISceneViewerManager ViewerManager
            { get; }

        /// <summary>
        /// Gets the channel sequence manager.
        /// </summary>
        /// <value>The channel sequence manager.</value>
        new IChannelSequenceManager ChannelSequenceManager
            { get; }

        /// <summary>
        /// Gets the channel download manager.
        /// </summary>
        /// <value>The channel download manager.</value>
        new IChannelDownloadManager ChannelDownloadManager
            { get; }
    }
}
