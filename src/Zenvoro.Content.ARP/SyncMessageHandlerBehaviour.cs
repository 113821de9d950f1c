/*
 * Turns "Sync" interaction requests from MessageManager into AppSequenceBehaviour calls for
 * channel lists, downloads, loads, scenes and unlock codes. It also relays sync manager, channel
 * sequence and unlock-code events back as ARPCoherentControllerManager notifications. A single
 * syncState holds the cache JSON, the remote comparison JSON, the unlock-code JSON and the last
 * loaded channel ID. The Update* helpers fill its fields, and RefreshSyncState pushes it whole to
 * the web bridge. The legacySyncRequest flag chains a list request into a download and then a
 * load, and it blocks competing load and download requests until that chain ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using belmevel.Internal;
using Zenvoro.Misc;
using UnityEngine;

namespace Zenvoro.Content.ARP
{	
	public class SyncMessageHandlerBehaviour : MonoBehaviour
	{
		/// <summary>
		/// When left unassigned in the inspector, Awake fills this by searching the scene.
		/// </summary>
		public AppSequenceBehaviour AppSequenceMgr;

		#region Instance Fields

		/// <summary>
		/// This snapshot is sent whole on every refresh, so each Update* helper only rewrites its
		/// own fields and leaves the rest as last computed.
		/// </summary>
		private SyncState syncState;
		/// <summary>
		/// Stays null until the first channel list completes. Download requests look up channel
		/// info here, and the comparison JSON is built from its ChannelData.
		/// </summary>
		private IChannelListResponse lastChannelListResponse;
		/// <summary>
		/// Set from the request's flag once a channel list request has actually started. While it
		/// is true, load and download requests are refused. It is cleared when the chain fails,
		/// finishes downloading, or is cancelled.
		/// </summary>
		private bool legacySyncRequest;

		#endregion

		#region Behaviour Overrides

		
		private void Update()
		{
		}

		private void Awake()
		{
			if(AppSequenceMgr == null) {
				AppSequenceMgr = FindObjectOfType<AppSequenceBehaviour>();
			}
		}		
		
		// Use this for initialization
		private void Start()
		{
			// Registering again here is harmless, because RegisterListeners unsubscribes
			// everything before adding.
			RegisterListeners();

			// If the document became ready before this component subscribed, the
			// DocumentReadyEvent was missed, so the handler is run directly to push the initial
			// state.
			if(ARPCoherentControllerManager.SharedInstance.DocumentReady) {
				OnDocumentReadyEvent();
			}
		}
		
		private void OnEnable()
		{
			RegisterListeners();
		}
		
		private void OnDisable()
		{
			UnregisterListeners();
		}

		#endregion
		
		#region Helper methods

		private void RegisterListeners()
		{
			// Unsubscribing first makes repeated calls from OnEnable and Start idempotent. Without
			// it, each handler would be attached twice and run twice per event.
			UnregisterListeners();
			
			MessageManager.SharedInstance.InteractionRequestReceivedEvent += OnInteractionRequestReceivedEvent;

			ARPCoherentControllerManager.SharedInstance.DocumentReadyEvent += OnDocumentReadyEvent;
			// Lets the controller manager pull the current unlock code on demand.
			// UnregisterListeners sets it back to null.
			ARPCoherentControllerManager.SharedInstance.Callback_GetUnlockCode = () => {
				return ARPAuthHelper.GetUnlockCode();
			};

			// The sync and sequence status objects can be null, and their subscriptions are then
			// skipped.
			ISyncManagerStatus syncStatus = AppSequenceMgr != null ? AppSequenceMgr.ChannelSyncStatus : null;
			if(syncStatus != null) {
				syncStatus.ChannelSyncCancelledEvent += OnChannelDownloadCancelled;
				syncStatus.ChannelSyncProgressEvent += OnChannelDownloadProgress;
				syncStatus.ChannelSyncStartedEvent += OnChannelDownloadStarted;
				syncStatus.ChannelSyncFailedEvent += OnChannelDownloadFailed;
				syncStatus.ChannelSyncCompletedEvent += OnChannelDownloadComplete;
				
				syncStatus.ChannelListRequestStartedEvent += OnChannelListRequestStartedEvent;
				syncStatus.ChannelListRequestProgressEvent += OnChannelListRequestProgressEvent;
				syncStatus.ChannelListRequestCompletedEvent += OnChannelListRequestCompletedEvent;
			}

			IChannelSequenceStatus sequenceStatus = AppSequenceMgr != null ? AppSequenceMgr.ChannelSequenceStatus : null;
			if(sequenceStatus != null) {
				sequenceStatus.ChannelLoadedEvent += OnChannelLoadedEvent;
			}
			
			ARPAuthHelper.AuthPrefs.UnlockCodeChangedEvent += OnUnlockCodeChangedEvent;
		}
		
		private void UnregisterListeners()
		{
			MessageManager.SharedInstance.InteractionRequestReceivedEvent -= OnInteractionRequestReceivedEvent;

			ARPCoherentControllerManager.SharedInstance.DocumentReadyEvent -= OnDocumentReadyEvent;
			ARPCoherentControllerManager.SharedInstance.Callback_GetUnlockCode = null;

			ISyncManagerStatus syncStatus = AppSequenceMgr != null ? AppSequenceMgr.ChannelSyncStatus : null;
			if(syncStatus != null) {
				syncStatus.ChannelSyncCancelledEvent -= OnChannelDownloadCancelled;
				syncStatus.ChannelSyncProgressEvent -= OnChannelDownloadProgress;
				syncStatus.ChannelSyncStartedEvent -= OnChannelDownloadStarted;
				syncStatus.ChannelSyncFailedEvent -= OnChannelDownloadFailed;
				syncStatus.ChannelSyncCompletedEvent -= OnChannelDownloadComplete;
				
				syncStatus.ChannelListRequestStartedEvent -= OnChannelListRequestStartedEvent;
				syncStatus.ChannelListRequestProgressEvent -= OnChannelListRequestProgressEvent;
				syncStatus.ChannelListRequestCompletedEvent -= OnChannelListRequestCompletedEvent;
			}

			IChannelSequenceStatus sequenceStatus = AppSequenceMgr != null ? AppSequenceMgr.ChannelSequenceStatus : null;
			if(sequenceStatus != null) {
				sequenceStatus.ChannelLoadedEvent -= OnChannelLoadedEvent;
			}
			
			ARPAuthHelper.AuthPrefs.UnlockCodeChangedEvent -= OnUnlockCodeChangedEvent;
		}
		
		/// <summary>
		/// Only the "Sync" category is handled, and unknown method names fall through without
		/// effect. Handlers that take an argument read parameters[0] through ToString, and get an
		/// empty string when the array is null, empty, or holds a null first element.
		/// </summary>
		private void OnInteractionRequestReceivedEvent(object callingObject, string contentName, string categoryName, string methodName, params object[] parameters)
		{
			if(categoryName == "Sync")
			{
				string unlockCode;
				string requestAsLegacy;
				string channelID;
				string sceneName;    
				switch(methodName) {
				case "SetUnlockCode":
					unlockCode = (parameters != null && parameters.Length >= 1 && parameters[0] != null ? parameters[0].ToString() : "");
					OnUnlockCodeUpdateRequestEvent(unlockCode);
					break;
				case "RequestChannelList":
					requestAsLegacy = (parameters != null && parameters.Length >= 1 && parameters[0] != null ? parameters[0].ToString() : "");
					OnChannelListRequestedEvent(StringConverter.GetBool(requestAsLegacy, true));
					break;
				case "DownloadChannel":
					channelID = (parameters != null && parameters.Length >= 1 && parameters[0] != null ? parameters[0].ToString() : "");
					OnChannelDownloadStartRequestEvent(channelID);
					break;
				case "CancelChannelDownload":
					channelID = (parameters != null && parameters.Length >= 1 && parameters[0] != null ? parameters[0].ToString() : "");
					OnChannelDownloadCancelRequestEvent(channelID);
					break;
				case "RequestLastLoadedChannelID":
					OnGetLastLoadedChannelIDRequestEvent();
					break;	
				case "LoadChannel":
					channelID = (parameters != null && parameters.Length >= 1 && parameters[0] != null ? parameters[0].ToString() : "");
					OnLoadChannelRequest(channelID);
					break;	
				case "LoadLastLoadedChannel":
					// Uses the ID cached in syncState, which may be empty or null. In that case
					// OnLoadChannelRequest reports a load failure.
					OnLoadChannelRequest(syncState.LastLoadedChannelID);
					break;	
				case "UnloadChannel":
					channelID = (parameters != null && parameters.Length >= 1 && parameters[0] != null ? parameters[0].ToString() : "");
					OnUnloadChannelRequestEvent(channelID);
					break;	
				case "LoadScene":
					sceneName = (parameters != null && parameters.Length >= 1 && parameters[0] != null ? parameters[0].ToString() : "");
					OnLoadSceneRequestEvent(sceneName);
					break;
				case "UnloadScene":
					OnUnloadSceneRequestEvent();
					break;
				case "ReturnToLandingPage":
					OnReturnToLandingPageRequestEvent();
					break;
				}
			}
		}
		
		
		#region Authentication Event Handlers
		private void OnUnlockCodeUpdateRequestEvent(string toCode)
		{
			ARPAuthHelper.SetUnlockCode(toCode);
		}
		
		private void OnUnlockCodeChangedEvent(IServerAuth auth)
		{
			// Fires after any unlock-code change in AuthPrefs, including ones made through
			// SetUnlockCode above.
			ARPCoherentControllerManager.SharedInstance.NotifyUnlockCodeChanged(auth.UnlockCode);
		}
		#endregion
		

		
		#region Cache Access Event Handlers
		private void OnGetLastLoadedChannelIDRequestEvent()
		{
			IChannelDBEntry channelDBEntry = BelmevelResources.SharedInstance.SyncUtil.ChannelBridge.FindLastLoadedEntry();
			// Replies with an empty string when no channel has been loaded yet.
			ARPCoherentControllerManager.SharedInstance.NotifyLastLoadedChannelID(channelDBEntry == null ? string.Empty : channelDBEntry.ID);
		}
		#endregion
		
		#region Channel List and Sync
		/// <summary>
		/// Does nothing while a chained request is running, or when AppSequenceMgr refuses to start
		/// the list request. Neither case sends a notification. Once started, it reports whether
		/// the last loaded channel's download could be skipped, based on whether an unpacked copy
		/// of that channel exists.
		/// </summary>
		void OnChannelListRequestedEvent(bool asLegacyRequest)
		{
			// Fail silently.
			if(legacySyncRequest) {
				return;
			}
			else if(!(AppSequenceMgr.StartChannelListRequest())) {
				return;
			}
			
			legacySyncRequest = asLegacyRequest;

			IChannelDBEntry dbEntry = BelmevelResources.SharedInstance.SyncUtil.ChannelBridge.FindLastLoadedEntry();
			if(dbEntry != null) {
				ARPCoherentControllerManager.SharedInstance.NotifyCanSkipChannelDownload(dbEntry.ID, 
					ARPAppHelper.HasUnpackedChannel(dbEntry.ID, true) ? SkipChannelDownload.csSkippable : SkipChannelDownload.csInvalid);
			}
		}
		
		/// <summary>
		/// The checks run in order: a chain is running, the ID is empty, then LoadChannel returns
		/// false. The first that fails sets the message reported with the ID. Success is not
		/// reported here; OnChannelLoadedEvent pushes the new state.
		/// </summary>
		private void OnLoadChannelRequest(string channelID)
		{
			string errMsg = null;
			if(legacySyncRequest) {
				errMsg = "Already running a sync request.";
			}
			else if(channelID == null || channelID.Length == 0) {
				errMsg = "Cannot load empty group ID.";
			}
			else if(!AppSequenceMgr.LoadChannel(channelID)) {
				errMsg = "Unable to load '" + channelID + "'.";
			}
			
			if(errMsg != null && errMsg.Length > 0) {
				ARPCoherentControllerManager.SharedInstance.NotifyChannelLoadFailed(channelID, errMsg);
			}
		}
		
		/// <summary>
		/// Needs a channel list fetched earlier, because the download info comes from
		/// lastChannelListResponse by exact ID match. For example, with a list of IDs "a" and "b",
		/// a request for "c" reports "No channel information found to download."
		/// </summary>
		void OnChannelDownloadStartRequestEvent(string channelID)
		{
			IChannelCacheInfo dlChannel = null;
			string errMsg = null;
			if(legacySyncRequest) {
				errMsg = "Already attempting to download content.";
			}
			else {
				IChannelCacheInfo[] channelArray = lastChannelListResponse == null ? null : lastChannelListResponse.ChannelData;
				if(channelArray != null) {
					for(int i = 0; i < channelArray.Length; ++i) {
						if(channelArray[i].ID == channelID) {
							dlChannel = channelArray[i];
							break;
						}
					}
				}
			}

			// A download starts only when a matching entry was found and no error was set. Every
			// other path reports a download failure.
			if(dlChannel != null && (errMsg == null || errMsg.Length == 0)) {
				AppSequenceMgr.StartChannelDownload(dlChannel);
			}
			else {
				if(errMsg == null || errMsg.Length == 0) {
					errMsg = "No channel information found to download.";
				}
				
				ARPCoherentControllerManager.SharedInstance.NotifyChannelDownloadFailure(channelID, errMsg);
			}
			
			return;
		}
		
		private void OnChannelDownloadCancelRequestEvent(string channelID)
		{
			AppSequenceMgr.CancelCurrentChannelDownload(channelID);
		}

		private void OnUnloadChannelRequestEvent(string channelID)
		{
			AppSequenceMgr.UnloadChannel(channelID);
		}

		private void OnReturnToLandingPageRequestEvent()
		{
			AppSequenceMgr.UnloadCurrentChannel();
		}
		
		#endregion
		
		#region Scene Handling
		
		private void OnLoadSceneRequestEvent(string sceneID)
		{
			AppSequenceMgr.LoadScene(sceneID);
		}
		
		private void OnUnloadSceneRequestEvent()
		{
			AppSequenceMgr.UnloadScene();
		}
		
		#endregion
		
		
		#region Document Loading Event Handlers
		/// <summary>
		/// Each part is filled with refresh set to false, so the web bridge gets one combined push
		/// at the end instead of three.
		/// </summary>
		private void OnDocumentReadyEvent()
		{
			UpdateCurrentCacheState(false);
			
			IChannelDBEntry lastLoadedDBEntry = BelmevelResources.SharedInstance.SyncUtil.ChannelBridge.FindLastLoadedEntry();
			UpdateLastLoadedChannelID(lastLoadedDBEntry == null ? string.Empty : lastLoadedDBEntry.ID, false);
			
			UpdateCurrentUnlockCodeState(false);
			
			//		 We should be ready to send the initialized event...		
			RefreshSyncState();
		}
		#endregion
		
		
		#region Sync Manager Events

		void OnChannelListRequestStartedEvent(string unlockCode)
		{
			ARPCoherentControllerManager.SharedInstance.NotifyChannelListRequestStarted();
		}

		void OnChannelListRequestProgressEvent(string unlockCode, float progress)
		{
			ARPCoherentControllerManager.SharedInstance.NotifyChannelListRequestProgress(progress);
		}
		
		/// <summary>
		/// The response is stored first, so that UpdateCurrentCacheState compares against this
		/// list. Note that requestAsLegacy comes from the response itself, while legacySyncRequest
		/// is this component's chain flag.
		/// </summary>
		void OnChannelListRequestCompletedEvent(string unlockCode, IChannelListResponse response)
		{
			lastChannelListResponse = response;

			IChannelCacheInfo[] cacheInfoData = response.ChannelData;
			bool requestAsLegacy = response.LegacyRequest == true;

			// If we don't have a full FAIL, we want to update the DB.
			if(response.ErrorCode != ChannelListRequestErrorType.Request) {
				IUnlockCodeCacheInfo[] ucCacheInfoData = response.UnlockCodeData;

				// A legacy response only drops the entry named by this unlock code when no
				// unlock-code data came back. A non-legacy response clears every entry, so the
				// saved set ends up matching exactly what the server returned.
				bool updateForOneUc = requestAsLegacy;
				if(updateForOneUc) { 
					if(ucCacheInfoData == null || ucCacheInfoData.Length == 0) {
						BelmevelResources.SharedInstance.SyncUtil.UnlockCodeBridge.RemoveForName(unlockCode);
					}
				}
				else {
					// Always clear post NonLegacy request
					BelmevelResources.SharedInstance.SyncUtil.UnlockCodeBridge.RemoveAll();
				}

				// Update DB.
				if(ucCacheInfoData != null) {
					for(int i = 0; i < ucCacheInfoData.Length; ++i) {
						IUnlockCodeCacheInfo info = ucCacheInfoData[i];
						
						// Each returned unlock code is copied into a fresh DB entry and saved one
						// by one.
						UnlockCodeDBEntry entry = new UnlockCodeDBEntry();
						entry.ID = info.ID;
						entry.Name = info.Name;
						entry.ChannelIDs = info.ChannelIDs;
						entry.LastModified = info.LastModifiedTime;

						BelmevelResources.SharedInstance.SyncUtil.UnlockCodeBridge.Save(entry);
					}
				}
				
				UpdateCurrentUnlockCodeState(false);
			}

			// The cache state is recomputed even after a full failure, using the ChannelData of
			// the response just stored.
			UpdateCurrentCacheState(false);
			RefreshSyncState();

			// Any error message or any error code other than None counts as failure, and it also
			// ends a running chain.
			if(!string.IsNullOrEmpty(response.ErrorMsg) || 
			   response.ErrorCode != ChannelListRequestErrorType.None) {
				ARPCoherentControllerManager.SharedInstance.NotifyChannelListRequestFailure(response.ErrorCode);
				if(legacySyncRequest) {
					legacySyncRequest = false;					
				}
			}
			else if(legacySyncRequest) {
				// Assume single
				IChannelCacheInfo dlChannelInfo = null;
				// A legacy response downloads its first channel. Otherwise the first unlock code
				// whose Name matches ignoring case, and which has channel IDs, picks its first ID.
				// For example, code "ABC" matching Name "abc" with IDs ["c2","c5"] downloads the
				// ChannelData entry whose ID is "c2".
				if(requestAsLegacy) {
					dlChannelInfo = cacheInfoData != null && cacheInfoData.Length > 0 ? cacheInfoData[0] : null;
				}
				else {
					IUnlockCodeCacheInfo relUC = response.UnlockCodeData.FirstOrDefault(
						c => (string.Equals(c.Name, unlockCode, System.StringComparison.OrdinalIgnoreCase)
					      && c.ChannelIDs.Length > 0));

					dlChannelInfo = relUC == null ? null : cacheInfoData.FirstOrDefault(c => c.ID == relUC.ChannelIDs[0]);
				}

				// With no channel to download, the chain ends as NoData. Otherwise
				// legacySyncRequest stays set, so OnChannelDownloadComplete will load the channel.
				if(dlChannelInfo == null) {
					ARPCoherentControllerManager.SharedInstance.NotifyChannelListRequestFailure(ChannelListRequestErrorType.NoData);
					legacySyncRequest = false;
				}
				else {
					ARPCoherentControllerManager.SharedInstance.NotifyChannelListRequestCompleted();
					AppSequenceMgr.StartChannelDownload(dlChannelInfo);
				}
			}
			else {
				// Outside a chain, a clean response is only reported as completed.
				ARPCoherentControllerManager.SharedInstance.NotifyChannelListRequestCompleted();
			}
		}

		void OnChannelDownloadStarted(IChannelCacheInfo channel)
		{
			ARPCoherentControllerManager.SharedInstance.NotifyChannelDownloadStarted(channel.ID);
			// Repeats the skip check for the channel now downloading, so the UI knows whether an
			// unpacked copy already exists.
			ARPCoherentControllerManager.SharedInstance.NotifyCanSkipChannelDownload(channel.ID,
				ARPAppHelper.HasUnpackedChannel(channel.ID, true) ? 
				SkipChannelDownload.csSkippable : 
				SkipChannelDownload.csInvalid);
		}
		
		void OnChannelDownloadProgress(IChannelCacheInfo channel, float progress)
		{
			ARPCoherentControllerManager.SharedInstance.NotifyChannelDownloadProgress(channel.ID, progress, 0);
		}
		
		/// <summary>
		/// The cache state is pushed right away (refresh true) before completion is reported. In a
		/// chain, the flag is cleared and the downloaded channel is loaded.
		/// </summary>
		void OnChannelDownloadComplete(IChannelCacheInfo channel)
		{
			UpdateCurrentCacheState(true);
			ARPCoherentControllerManager.SharedInstance.NotifyChannelDownloadCompleted(channel.ID);
			
			if(legacySyncRequest) {
				legacySyncRequest = false;
				AppSequenceMgr.LoadChannel(channel.ID);
			}
		}
		
		/// <summary>
		/// A failed download ends a chain without loading anything.
		/// </summary>
		void OnChannelDownloadFailed(IChannelCacheInfo channel, string error)
		{
			UpdateCurrentCacheState(true);
			ARPCoherentControllerManager.SharedInstance.NotifyChannelDownloadFailure(channel.ID, error);
			if(legacySyncRequest) {
				legacySyncRequest = false;
			}
		}
		
		/// <summary>
		/// After a cancel, a running chain still loads the channel if an unpacked copy exists. The
		/// flag is cleared on both paths.
		/// </summary>
		void OnChannelDownloadCancelled(IChannelCacheInfo channel)
		{
			UpdateCurrentCacheState(true);
			// Try load if we have a valid .channel file.
			if(legacySyncRequest && ARPAppHelper.HasUnpackedChannel(channel.ID, true))
			{
				legacySyncRequest = false;
				AppSequenceMgr.LoadChannel(channel.ID);
			}
			legacySyncRequest = false;
		}
		
		#endregion
		
		#region Load/Unload Channel Events
		
		/// <summary>
		/// A missing channel or entry stores null as the last loaded ID, unlike the empty string
		/// used in OnDocumentReadyEvent. Both helpers are called without refresh, and a single push
		/// follows.
		/// </summary>
		private void OnChannelLoadedEvent(ILoadedChannel loadedChannel)
		{
			IChannelDBEntry dbEntry = loadedChannel == null || loadedChannel.ChannelEntry == null ? null : loadedChannel.ChannelEntry;
			UpdateLastLoadedChannelID(dbEntry == null ? null : dbEntry.ID, false);
			UpdateCurrentCacheState(false);

			RefreshSyncState();
		}
				
		/// <summary>
		/// Refreshes by default. The callers here pass false and push afterward themselves.
		/// </summary>
		void UpdateLastLoadedChannelID(string id, bool refresh = true)
		{
			syncState.LastLoadedChannelID = id;
			
			// RefreshSyncState...
			if(refresh) {
				RefreshSyncState();
			}
		}

		#endregion
		
		#region Refresh Sync State
		
		/// <summary>
		/// The comparison JSON receives null when no channel list has completed yet.
		/// </summary>
		void UpdateCurrentCacheState(bool refresh = true)
		{
			syncState.CurrentCacheStateJSON = BelmevelResources.SharedInstance.SyncUtil.GenerateCurrentCacheStatusJSON();
			syncState.RemoteComparisonStateJSON = BelmevelResources.SharedInstance.SyncUtil.GenerateComparisonCacheStatusJSON(lastChannelListResponse == null ? null : 
				lastChannelListResponse.ChannelData);
			
			if(refresh) {
				RefreshSyncState();
			}
		}
		
		void UpdateCurrentUnlockCodeState(bool refresh = true)
		{
			syncState.CurrentUnlockCodeState = BelmevelResources.SharedInstance.SyncUtil.GenerateCurrentUnlockCodeStatusJSON();
			
			if(refresh) {
				RefreshSyncState();
			}
		}
		
		/// <summary>
		/// Sends the whole syncState each time, not only the fields that changed.
		/// </summary>
		void RefreshSyncState()
		{
			ARPCoherentControllerManager.SharedInstance.WebBridge.NotifySyncState(syncState);
		}
		#endregion
		#endregion

	}
}
