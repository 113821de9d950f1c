using UnityEngine;
using Zenvoro.Content.ARP;

namespace belmevel.Internal
{
    /// <summary>
    /// Finds the common controllers of the scene: the viewer manager, the channel sequence manager and the channel download manager.
    /// </summary>
    public static class BelmevelSceneControllers
    {
        /// <summary>
        /// One shared instance. Its properties search the scene on every access and cache nothing.
        /// </summary>
        private static readonly SceneControllerStatuses sharedStatus = new SceneControllerStatuses();

        /// <summary>
        /// The controllers active in the scene now (each null while there is none).
        /// </summary>
        public static IBelmevelSceneControllerStatuses SharedStatus
        {
            get { return sharedStatus; }
        }

        private class SceneControllerStatuses : IBelmevelSceneControllerStatuses
        {
            public ISceneViewerManagerStatus ViewerManager
            {
                get { return Find<ISceneViewerManagerStatus>(); }
            }

            public IChannelSequenceStatus ChannelSequenceManager
            {
                get { return Find<IChannelSequenceStatus>(); }
            }

            public IChannelDownloadManagerStatus ChannelDownloadManager
            {
                get { return Find<IChannelDownloadManagerStatus>(); }
            }

            /// <summary>
            /// Scans every active MonoBehaviour on each call, so avoid it in per-frame code. When
            /// several objects implement T, the first one found wins, and that order is not
            /// defined.
            /// </summary>
            private static T Find<T>() where T : class
            {
                foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                {
                    T found = behaviour as T;
                    if (found != null)
                    {
                        return found;
                    }
                }
                return null;
            }
        }
    }
}
