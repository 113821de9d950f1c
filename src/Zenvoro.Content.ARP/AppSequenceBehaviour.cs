using UnityEngine;
using System;
using eldalio;
using belmevel;
using belmevel.Internal;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// Bridges view requests to the sync manager and the channel sequence controller, and turns
	/// some sequence events into UI navigation.
	/// </summary>
	public class AppSequenceBehaviour : MonoBehaviour
	{
		//view -> native channel list req event: SyncManager.StartChannelListRequest
		//native channel list -> view event: app -> sync download complete cb
		//native channel refresh progress -> view event: SyncManager.OnChannelListRequestProgress
		//view -> native download start event: SyncManager.StartDownloadingChannel
		//view -> native download cancel event: SyncManager.CancelAllChannelDownloads
		//native download progress -> view event: SyncManager.OnChannelDownloadProgress
		//native download result -> view event: app -> sync download complete cb
		
		//view -> native unload active channel event: unload active channel content and show landing page
		//view -> native unload active channel content event: unload active channel content and reveal target scanner
		//view -> native load/enable specific channel event: load channel based on ID
		
		//content desc -> native show scene
		//content desc -> native unload scene

		//content desc <- native capture screenshot (happens automatically after screenshot camera animation plays)
		//native screenshot captured event -> view event: javascript callback triggered by capture screenshot

		//view -> native load scene event: load content view for specific scene ID

		//native video captured -> view event: javascript callback triggered by capture video

		//view -> save photo gallery item event: save last captured screenshot to gallery (UI.GalleryItemHD)
		//view -> save photo to camera roll event: 
		//native save to camera roll status event -> view:

		//native perform teardown -> teardown manager could not be found on the scene
		
		// native gallery status change event -> view: private <texturesarray> Texture2Ds, bool isGalleryOpen
		//view -> desc event: (ARPGestureManager) setCanReplicateObjects, onNewManipulableCreated, onManipulableSelectedEvent
		
		//view -> native universal back button event: on back button event UI.Back
		
		//*** handle synchronous responses
		
		//view -> save photo to camera roll event: 
		
		//view -> save photo gallery item event: save last captured screenshot to gallery (UI.GalleryItemHD)
		//view -> share content requested event: Social.ShareButton
		
		public ChannelSequenceBehaviour ContentController;

		/// <summary>
		/// These three are filled lazily on first access of the matching property and then reused.
		/// </summary>
		private SyncManager cachedSyncManager;
		private IChannelDownloadManager cachedChannelDownloadMgr;
		private IChannelListBridge cachedChannelDownloadConfig;
		
		
		public IChannelSequenceStatus ChannelSequenceStatus
		{
			// This is null when ContentController has not been assigned in the scene.
			get { return ContentController; }
		}
		
		
		public ISyncManagerStatus ChannelSyncStatus
		{
			// Same instance as ChannelSyncManager, exposed through its status interface.
			get { return ChannelSyncManager; }
		}
		
		/// <summary>
		/// Created on first access and wired to both collaborators. This can add a
		/// ChannelDownloadManager component to this GameObject as a side effect.
		/// </summary>
		public ISyncManager ChannelSyncManager
		{
			get
			{
				if (cachedSyncManager == null)
				{
					cachedSyncManager = new SyncManager();
					cachedSyncManager.ChannelDownloader = ChannelDownloadMgr;
					cachedSyncManager.ChannelListReceiver = ChannelDownloadConfig;
				}
				
				return cachedSyncManager;
			}
		}

		/// <summary>
		/// Uses any component on this GameObject that implements the interface. If none is found,
		/// it adds the concrete ChannelDownloadManager, so a downloader is always returned.
		/// </summary>
		private IChannelDownloadManager ChannelDownloadMgr
		{
			get
			{
				if (cachedChannelDownloadMgr == null)
				{
					cachedChannelDownloadMgr = GetComponent(typeof(IChannelDownloadManager)) as IChannelDownloadManager;

					if (cachedChannelDownloadMgr == null)
					{
						cachedChannelDownloadMgr = gameObject.AddComponent<ChannelDownloadManager>();
					}
				}

				return cachedChannelDownloadMgr;
			}
		}

		/// <summary>
		/// No fallback component is added here. When the component is missing, this returns null,
		/// and every access retries the lookup and logs again.
		/// </summary>
		private IChannelListBridge ChannelDownloadConfig
		{
			get
			{
				if (cachedChannelDownloadConfig == null)
				{
					cachedChannelDownloadConfig = GetComponent(typeof(IChannelListBridge)) as IChannelListBridge;
					if (cachedChannelDownloadConfig == null)
					{
						Debug.LogException(new NullReferenceException("AppSequenceBehaviour.ChannelDownloadConfig could not be found."), this);
					}
				}
				
				return cachedChannelDownloadConfig;
			}
		}

		/// <summary>
		/// ContentController must be assigned before enabling, or this throws. The subscriptions
		/// here are undone one for one in OnDisable.
		/// </summary>
		void OnEnable()
		{
			if (ChannelSyncManager != null)
			{
				ChannelSyncManager.ChannelListRequestStartedEvent += OnChannelListRequestStartedEvent;
			}
			ContentController.ChannelUnloadStartedEvent += OnChannelUnloadStartedEvent;
		}

		void OnDisable()
		{
			if (ChannelSyncManager != null)
			{
				ChannelSyncManager.ChannelListRequestStartedEvent -= OnChannelListRequestStartedEvent;
			}
			ContentController.ChannelUnloadStartedEvent -= OnChannelUnloadStartedEvent;
		}

		public bool StartChannelListRequest()
		{
			return ChannelSyncManager.StartChannelListRequest();
		}

		public void StartChannelDownload(IChannelCacheInfo channel)
		{
			ChannelSyncManager.StartDownloadingChannel(channel, BelmevelResources.SharedInstance.SyncUtil);
		}
		
		/// <summary>
		/// A null or empty ID cancels every running channel download, not just one.
		/// </summary>
		public void CancelCurrentChannelDownload(string channelID)
		{
			if (string.IsNullOrEmpty(channelID))
			{
				ChannelSyncManager.CancelAllChannelDownloads();
			}
			else
			{
				ChannelSyncManager.CancelCurrentChannelDownload(channelID);
			}
		}
		
		/// <summary>
		/// Returns false, without touching the controller, when the ID has no entry in the channel
		/// DB.
		/// </summary>
		public bool LoadChannel(string channelID)
		{
			IChannelDBEntry toLoad = BelmevelResources.SharedInstance.SyncUtil.ChannelBridge.FindEntry(channelID);

			Debug.Log("AppSequenceBehaviour".InRichColor(Color.grey) + ".OnLoadChannelRequest: " + channelID + " found channel: " + (toLoad != null));

			return PerformLoadChannelRequest(toLoad);
		}

		/// <summary>
		/// The ID is ignored, and whatever channel is current is unloaded.
		/// </summary>
		public void UnloadChannel(string channelID)
		{
			UnloadCurrentChannel();
		}

		
		
		public void LoadScene(string sceneID)
		{
			Debug.Log("AppSequenceBehaviour".InRichColor(Color.grey) + ".OnLoadSceneRequestEvent: '" + sceneID + "'");
			
			ContentController.StartLoadingARPContentsRequest(sceneID);
		}

		public void UnloadScene()
		{
			Debug.Log("AppSequenceBehaviour".InRichColor(Color.grey) + ".OnUnloadSceneRequest");

			ContentController.StartUnloadingARPContentsRequest();
		}
		
		public void UnloadCurrentChannel()
		{
			Debug.Log("AppSequenceBehaviour".InRichColor(Color.grey) + ".OnClearCurrentChannelRequestEvent");
			
			ContentController.StartUnloadingChannelRequest();
		}
		
		#region Content sequence event firers
		
		private bool PerformLoadChannelRequest(IChannelDBEntry toLoad) {
			if (toLoad == null) {
				return false;
			}
			return ContentController.StartLoadingChannelRequest(toLoad);
		}

		#endregion

		/// <summary>
		/// Starting a new channel list request unloads any channel whose state is not Unknown. The
		/// unlock code is not used here.
		/// </summary>
		private void OnChannelListRequestStartedEvent(string unlockCode)
		{
			if (ContentController.CurrentState != ChannelSequenceState.Unknown)
			{
				ContentController.StartUnloadingChannelRequest();
			}
		}

		/// <summary>
		/// Every channel unload, whatever started it, sends the UI back to the landing page.
		/// </summary>
		private void OnChannelUnloadStartedEvent(IChannelDBEntry channel)
		{
			ARPCoherentControllerManager.SharedInstance.RequestReturnToLandingPage();
		}
	}
}
