/*
 * Runs channel downloads in the background by advancing each download operation one step per Unity
 * frame and turning its progress and outcome into public events. StartDownloadingChannelRequest
 * builds an operation and wires its channel-level and element-level callbacks to this component's
 * events. It then adds the operation to the shared channelDownloaders list and raises the
 * sync-started event. Update steps every listed operation and, once one is done, removes it and
 * raises completed or failed depending on whether its Error is empty. Cancelling disposes and
 * removes matching operations, and the progress queries average Progress over the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using belmevel.Internal;
using eldalio.Operations;

using IChannelListResponse = belmevel.Internal.IChannelListResponse;

namespace Zenvoro.Content.ARP {
	public class ChannelDownloadManager : MonoBehaviour, IChannelDownloadManager {
#region ChannelDownloadManagerStatus
		public event ChannelSyncStartedDelegate ChannelSyncStartedEvent;
		/// <summary>
		/// Each Raise helper checks for subscribers first, so raising an event that has no handlers
		/// does nothing instead of throwing.
		/// </summary>
		private void RaiseChannelSyncStartedEvent(belmevel.Internal.IChannelCacheInfo channel) {
			if (ChannelSyncStartedEvent != null) {
				ChannelSyncStartedEvent(channel);
			}
		}

		public event ChannelSyncProgressDelegate ChannelSyncProgressEvent;
		private void RaiseChannelSyncProgressEvent(belmevel.Internal.IChannelCacheInfo channel, float progress) {
			if (ChannelSyncProgressEvent != null) {
				ChannelSyncProgressEvent(channel, progress);
			}
		}

		public event ChannelSyncCompletedDelegate ChannelSyncCompletedEvent;
		private void RaiseChannelSyncCompletedEvent(belmevel.Internal.IChannelCacheInfo channel) {
			if (ChannelSyncCompletedEvent != null) {
				ChannelSyncCompletedEvent(channel);
			}
		}

		public event ChannelSyncFailedDelegate ChannelSyncFailedEvent;
		private void RaiseChannelSyncFailedEvent(belmevel.Internal.IChannelCacheInfo channel, string error) {
			if (ChannelSyncFailedEvent != null) {
				ChannelSyncFailedEvent(channel, error);
			}
		}

        public event ChannelSyncCancelledDelegate ChannelSyncCancelledEvent;
		private void RaiseChannelSyncCancelledEvent(belmevel.Internal.IChannelCacheInfo channel) 
        {
			if (ChannelSyncCancelledEvent != null) {
				ChannelSyncCancelledEvent(channel);
			}
		}

		public event ChannelObjectDownloadStartedDelegate ChannelObjectDownloadStartedEvent;
		private void RaiseChannelObjectDownloadStartedEvent(belmevel.Internal.IChannelCacheInfo channel) {
			if (ChannelObjectDownloadStartedEvent != null) {
				ChannelObjectDownloadStartedEvent(channel);
			}
		}

		public event ChannelObjectDownloadCompletedDelegate ChannelObjectDownloadCompletedEvent;
		private void RaiseChannelObjectDownloadCompletedEvent(belmevel.Internal.IChannelCacheInfo channel, int dlStatus) {
			if (ChannelObjectDownloadCompletedEvent != null) {
				ChannelObjectDownloadCompletedEvent(channel, dlStatus);
			}
		}

		public event ChannelObjectDownloadFailedDelegate ChannelObjectDownloadFailedEvent;
		private void RaiseChannelObjectDownloadFailedEvent(belmevel.Internal.IChannelCacheInfo channel, string error) {
			if (ChannelObjectDownloadFailedEvent != null) {
				ChannelObjectDownloadFailedEvent(channel, error);
			}
		}

		public event ChannelElementDownloadStartedDelegate ChannelElementDownloadStartedEvent;
		private void RaiseChannelElementDownloadStartedEvent(belmevel.Internal.IChannelCacheInfo channel, belmevel.Internal.ISceneCacheInfo element) {
			if (ChannelElementDownloadStartedEvent != null) {
				ChannelElementDownloadStartedEvent(channel, element);
			}
		}

		public event ChannelElementDownloadCompletedDelegate ChannelElementDownloadCompletedEvent;
		private void RaiseChannelElementDownloadCompletedEvent(belmevel.Internal.IChannelCacheInfo channel, belmevel.Internal.ISceneCacheInfo element, int dlStatus) {
			if (ChannelElementDownloadCompletedEvent != null) {
				ChannelElementDownloadCompletedEvent(channel, element, dlStatus);
			}
		}

		public event ChannelElementDownloadFailedDelegate ChannelElementDownloadFailedEvent;
		private void RaiseChannelElementDownloadFailedEvent(belmevel.Internal.IChannelCacheInfo channel, belmevel.Internal.ISceneCacheInfo element, string error) {
			if (ChannelElementDownloadFailedEvent != null) {
				ChannelElementDownloadFailedEvent(channel, element, error);
			}
		}

		/// <summary>
		/// The list is created with the field, so this normally returns the number of operations
		/// still in the list, whether they are running or not yet stepped.
		/// </summary>
		public int NumDownloadingChannels { get { return channelDownloaders == null ? 0 : channelDownloaders.Count; } }
#endregion ChannelDownloadManagerStatus

		/// <summary>
		/// This is the shared state for the whole component: an operation joins it when a start
		/// request is accepted and leaves it on completion, failure, cancellation, or when Update
		/// finds it already done.
		/// </summary>
		private List<ChannelDownloadOp> channelDownloaders = new List<ChannelDownloadOp>();

#region Unity Events
		/// <summary>
		/// Each operation gets at most one MoveNext per frame, so a channel's download speed in
		/// steps is tied to the frame rate.
		/// </summary>
		void Update() {
			for (var i = 0; i < channelDownloaders.Count; ++i) {
				var cd = channelDownloaders[i];
				if (!cd.IsDone) {
					cd.MoveNext();
					if (cd.IsDone) {	// operation completed
						// Decrementing i after RemoveAt means the next operation, which has
						// shifted down into this slot, is still visited in the same pass; for
						// example, with [A,B,C] and A finishing at i=0, i becomes -1, the loop's
						// ++i makes it 0, and B is stepped next.
						channelDownloaders.RemoveAt(i--);
						// A null or empty Error counts as success, so an operation that reports
						// failure must set a non-empty message.
						if (string.IsNullOrEmpty(cd.Error)) {	// success
							Debug.Log("Finished downloading channel: " + cd.ChannelInfo.ID);
							RaiseChannelSyncCompletedEvent(cd.ChannelInfo);
						}
						else {	// error
							Debug.LogError("Failed to download channel: " + cd.ChannelInfo.ID + "\n" + cd.Error);
							RaiseChannelSyncFailedEvent(cd.ChannelInfo, cd.Error);
						}
					}
					else {	// still running
						// Progress is raised only on frames where the operation is still running
						// after its step; the frame on which it finishes raises completed or
						// failed instead.
						RaiseChannelSyncProgressEvent(cd.ChannelInfo, cd.Progress);
					}
				}
				else {
					// An operation that was already done before being stepped is dropped without
					// raising completed or failed.
					Debug.LogWarning("Somehow a downloader snuck through: " + cd.ChannelInfo.ID);
					channelDownloaders.RemoveAt(i--);
				}
			}
		}
#endregion Unity Events

        /// <summary>
        /// Starts downloading channel contents in the background.
        /// </summary>
        /// <returns><c>true</c>, if channel sync was started, <c>false</c> otherwise.</returns>
        /// <param name="channel">Channel info.</param>
        /// <param name="syncUtil">Sync utility.</param>
        public bool StartDownloadingChannelRequest(belmevel.Internal.IChannelCacheInfo channel, belmevel.Internal.ISyncUtil syncUtil) {
            // A null channel is rejected without raising any event.
            if (channel == null) { return false; }
            // Only one operation per channel ID can be in the list, so a second request for the
            // same ID returns false while the first is still present.
            if (IsDownloadingChannel(channel.ID)) { return false; }

            ChannelDownloadOp op = new ChannelDownloadOp(channel, syncUtil);
            // The lambdas relay the operation's callbacks to this component's events; the element
            // callbacks carry no channel, so they take it from opref.ChannelInfo.
            op.ChannelDownloadStartedEvent += (IChannelDownloadOp opref, belmevel.Internal.IChannelCacheInfo cb_channel) => {
                RaiseChannelObjectDownloadStartedEvent(cb_channel);
            };

            op.ChannelDownloadedEvent += (IChannelDownloadOp opref, belmevel.Internal.IChannelCacheInfo cb_channel, int dlStatus) => {
                RaiseChannelObjectDownloadCompletedEvent(cb_channel, dlStatus);
            };

            op.ChannelDownloadFailedEvent += (IChannelDownloadOp opref, belmevel.Internal.IChannelCacheInfo cb_channel, string error) => {
                RaiseChannelObjectDownloadFailedEvent(cb_channel, error);
            };

            op.ElementDownloadStartedEvent += (IChannelDownloadOp opref, belmevel.Internal.ISceneCacheInfo element) => {
                RaiseChannelElementDownloadStartedEvent(opref.ChannelInfo, element);
            };

            op.ElementDownloadedEvent += (IChannelDownloadOp opref, belmevel.Internal.ISceneCacheInfo element, int dlStatus) => {
                RaiseChannelElementDownloadCompletedEvent(opref.ChannelInfo, element, dlStatus);
            };

            op.ElementDownloadFailedEvent += (IChannelDownloadOp opref, belmevel.Internal.ISceneCacheInfo element, string error) => {
                RaiseChannelElementDownloadFailedEvent(opref.ChannelInfo, element, error);
            };

            // The operation is added before the started event is raised, so a handler of that
            // event already sees IsDownloadingChannel return true and NumDownloadingChannels
            // include it.
            channelDownloaders.Add(op);
			RaiseChannelSyncStartedEvent(op.ChannelInfo);
			return true;
		}

        /// <summary>
        /// Cancels the channel download if it is running.
        /// </summary>
        /// <returns><c>true</c>, if channel download was cancelled, <c>false</c> otherwise.</returns>
        /// <param name="channelID">Channel ID.</param>
        public bool CancelChannelDownload(string channelID) {
            // ToArray takes a snapshot so that removing items from channelDownloaders inside the
            // loop does not break enumeration of the matches.
            var cancelList = channelDownloaders.Where(cd => cd.ChannelInfo.ID == channelID).ToArray();
            // If no operation has this ID, nothing is removed, no event is raised and the method
            // returns false.
            var rval = cancelList.Count() > 0;
            foreach (var c in cancelList) {
                // The channel info is read before Dispose so that the cancelled event does not
                // depend on reading the operation after disposal.
                var info = c.ChannelInfo;
                c.Dispose();
                channelDownloaders.Remove(c);

                RaiseChannelSyncCancelledEvent(info);
            }
            return rval;
        }

        /// <summary>
        /// Cancels all channel downloads.
        /// </summary>
        /// <returns>
        /// <c>true</c>, if at least one channel download was cancelled, <c>false</c> otherwise.
        /// </returns>
        public bool CancelAllChannelDownloads() {
            // An empty list returns false without raising any cancelled events.
            if (channelDownloaders.Count == 0) { return false; }
            while (channelDownloaders.Count > 0) {
                // Each call removes every operation that shares the first entry's ID, including
                // the first entry itself, so the list shrinks on every pass and the loop ends.
                CancelChannelDownload(channelDownloaders[0].ChannelInfo.ID);
            }
            return true;
        }

        /// <summary>
        /// Check if channel is currently downloading contents.
        /// </summary>
        /// <returns><c>true</c>, if channel contents are being downloaded, <c>false</c> otherwise.</returns>
        /// <param name="channelID">Channel ID.</param>
        public bool IsDownloadingChannel(string channelID) {
            return channelDownloaders.Any(cd => cd.ChannelInfo.ID == channelID);
        }

        /// <summary>
        /// Get the current download progress for a specific channel.
        /// </summary>
        /// <returns>The channel download progress.</returns>
        /// <param name="channelID">Channel ID.</param>
        public float GetChannelDownloadProgress(string channelID) {
            // An unknown ID yields 0, which cannot be told apart from a download that is listed
            // but has not progressed.
            var rval = 0f;
            var channels = channelDownloaders.Where(cd => cd.ChannelInfo.ID == channelID);
            var numChannels = channels.Count();
            if (numChannels > 0) {
                // The progress values of the matching operations are averaged; for example, two at
                // 0.2 and 0.6 each get weight 0.5 and give 0.4. Because the start request rejects
                // duplicate IDs, there is normally one match and its Progress is returned
                // unchanged.
                var weight = 1f / numChannels;
                foreach (var ch in channels) {
                    rval += ch.Progress * weight;
                }
            }
            return rval;
        }

        /// <summary>
        /// Gets the overall channel download progress.
        /// </summary>
        /// <returns>
        /// The overall channel download progress.
        /// </returns>
        public float GetOverallChannelDownloadProgress() {
            // This is the plain mean over the operations still listed; for example, 0.5 and 1.0
            // give 0.75, and an empty list gives 0. Finished operations leave the list, so the
            // divisor shrinks when one completes and the value can drop.
            float ret = 0f;
            if (channelDownloaders.Count > 0) {
                channelDownloaders.ForEach(cd => ret += cd.Progress);
                ret /= channelDownloaders.Count;
            }
            
            return ret;
        }

		#region MonoBehaviour
		// Use this for initialization
		void Start(){
			RegisterListeners();
		}

		/// <summary>
		/// Unity calls both OnEnable and Start when the component first activates, so
		/// RegisterListeners runs twice at that point.
		/// </summary>
		void OnEnable(){
			RegisterListeners();
		}

		void OnDisable(){
			UnregisterListeners();
		}

		void RegisterListeners(){
			UnregisterListeners();
		}

		void UnregisterListeners(){
		}
		#endregion

#region ChannelDownloader Callbacks
        void onChannelDownloadStarted(IChannelDownloadOp op, IChannelCacheInfo cb_channel) {
            RaiseChannelObjectDownloadStartedEvent(cb_channel);
        }

        void onChannelDownloaded(IChannelDownloadOp op, IChannelCacheInfo cb_channel, int dlStatus) {
            RaiseChannelObjectDownloadCompletedEvent(cb_channel, dlStatus);
        }

        void onChannelDownloadFailed(IChannelDownloadOp op, IChannelCacheInfo cb_channel, string error) {
            RaiseChannelObjectDownloadFailedEvent(cb_channel, error);
        }

        void onElementDownloadStarted(IChannelDownloadOp op, ISceneCacheInfo element) {
            RaiseChannelElementDownloadStartedEvent(op.ChannelInfo, element);
        }

        void onElementDownloaded(IChannelDownloadOp op, ISceneCacheInfo element, int dlStatus) {
            RaiseChannelElementDownloadCompletedEvent(op.ChannelInfo, element, dlStatus);
        }

        void onElementDownloadFailed(IChannelDownloadOp op, ISceneCacheInfo element, string error) {
            RaiseChannelElementDownloadFailedEvent(op.ChannelInfo, element, error);
        }
#endregion ChannelDownloader Callbacks
    }
}
