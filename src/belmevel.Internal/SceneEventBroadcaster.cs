/*
 * Turns the channel sequence's load and unload events and the app sequence's sync events into
 * static events keyed by channel ID, adding elapsed real seconds. Each start event records
 * Time.realtimeSinceStartup into one field per kind, and the matching end event subtracts it.
 * Listening lasts from OnEnable to OnDisable.
 */
using System;
using UnityEngine;
using Zenvoro.Content;
using Zenvoro.Content.ARP;

namespace belmevel.Internal
{
	// Tells any scene when a group (a channel) starts and ends its sync, and when it is loaded and
	// unloaded, with the seconds each took. RefreshListeners once a scene brings the app's sequence.
	public class SceneEventBroadcaster : MonoBehaviour
	{
		/// <summary>
		/// These are static, so subscribers need no reference to the instance; each is raised only
		/// when it has a subscriber.
		/// </summary>
		public static event Action<string, float> GroupLoadedEvent;
		public static event Action<string, float> GroupUnloadedEvent;
		public static event Action<string> GroupSyncSequenceStartedEvent;
		public static event Action<string, string> GroupSyncSequenceFailedEvent;
		public static event Action<string, float> GroupSyncSequenceFinishedEvent;

		IChannelSequenceStatus sequenceStatus;
		ISyncManagerStatus syncStatus;
		/// <summary>
		/// There is one start time per kind, so a second start before its end overwrites it. An end
		/// with no start seen measures from app start, since the field begins at 0.
		/// </summary>
		float loadStartTime;
		float unloadStartTime;
		float syncStartTime;

		void OnEnable()
		{
			RefreshListeners();
		}

		void OnDisable()
		{
			UnregisterListeners();
		}

		public void RefreshListeners()
		{
			// Unsubscribing first keeps the handlers from being added twice to the same status
			// objects when this runs again.
			UnregisterListeners();

			sequenceStatus = FindObjectOfType<ChannelSequenceBehaviour>();
			AppSequenceBehaviour appSequence = FindObjectOfType<AppSequenceBehaviour>();
			// The sync status comes from the app sequence; without one, no sync events are
			// forwarded.
			syncStatus = appSequence != null ? appSequence.ChannelSyncStatus : null;

			if (sequenceStatus != null)
			{
				sequenceStatus.ChannelLoadStartedEvent += OnChannelLoadStarted;
				sequenceStatus.ChannelLoadedEvent += OnChannelLoaded;
				sequenceStatus.ChannelUnloadStartedEvent += OnChannelUnloadStarted;
				sequenceStatus.ChannelUnloadedEvent += OnChannelUnloaded;
			}
			if (syncStatus != null)
			{
				syncStatus.ChannelSyncStartedEvent += OnChannelSyncStarted;
				syncStatus.ChannelSyncFailedEvent += OnChannelSyncFailed;
				syncStatus.ChannelSyncCompletedEvent += OnChannelSyncCompleted;
			}
		}

		void UnregisterListeners()
		{
			if (sequenceStatus != null)
			{
				sequenceStatus.ChannelLoadStartedEvent -= OnChannelLoadStarted;
				sequenceStatus.ChannelLoadedEvent -= OnChannelLoaded;
				sequenceStatus.ChannelUnloadStartedEvent -= OnChannelUnloadStarted;
				sequenceStatus.ChannelUnloadedEvent -= OnChannelUnloaded;
				sequenceStatus = null;
			}
			if (syncStatus != null)
			{
				syncStatus.ChannelSyncStartedEvent -= OnChannelSyncStarted;
				syncStatus.ChannelSyncFailedEvent -= OnChannelSyncFailed;
				syncStatus.ChannelSyncCompletedEvent -= OnChannelSyncCompleted;
				// Clearing the fields makes the next call do nothing until RefreshListeners finds
				// new sources.
				syncStatus = null;
			}
		}

		void OnChannelLoadStarted(IChannelDBEntry channel)
		{
			loadStartTime = Time.realtimeSinceStartup;
		}

		void OnChannelLoaded(ILoadedChannel loadedChannel)
		{
			if (GroupLoadedEvent != null)
			{
				GroupLoadedEvent(loadedChannel.ChannelEntry.ID, Time.realtimeSinceStartup - loadStartTime);
			}
		}

		void OnChannelUnloadStarted(IChannelDBEntry channel)
		{
			unloadStartTime = Time.realtimeSinceStartup;
		}

		void OnChannelUnloaded(IChannelDBEntry channel)
		{
			if (GroupUnloadedEvent != null)
			{
				GroupUnloadedEvent(channel.ID, Time.realtimeSinceStartup - unloadStartTime);
			}
		}

		void OnChannelSyncStarted(IChannelCacheInfo channel)
		{
			syncStartTime = Time.realtimeSinceStartup;
			if (GroupSyncSequenceStartedEvent != null)
			{
				GroupSyncSequenceStartedEvent(channel.ID);
			}
		}

		/// <summary>
		/// A failure passes on the error text but no duration; syncStartTime stays as it was set.
		/// </summary>
		void OnChannelSyncFailed(IChannelCacheInfo channel, string error)
		{
			if (GroupSyncSequenceFailedEvent != null)
			{
				GroupSyncSequenceFailedEvent(channel.ID, error);
			}
		}

		void OnChannelSyncCompleted(IChannelCacheInfo channel)
		{
			if (GroupSyncSequenceFinishedEvent != null)
			{
				GroupSyncSequenceFinishedEvent(channel.ID, Time.realtimeSinceStartup - syncStartTime);
			}
		}
	}
}
