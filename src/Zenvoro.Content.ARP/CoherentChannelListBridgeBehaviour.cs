using System;
using UnityEngine;
using belmevel.Internal;
using eldalio.Operations;
using IChannelListResponse = belmevel.Internal.IChannelListResponse;

namespace Zenvoro.Content.ARP {
	
	/// <summary>
	/// Runs at most one channel list request at a time, stepped from Update so callbacks happen on
	/// the main loop.
	/// </summary>
	public class CoherentChannelListBridgeBehaviour : MonoBehaviour, IChannelListBridge {
#region IChannelListBridgeStatus
		public event ChannelListRequestStartedDelegate ChannelListRequestStartedEvent;	// triggered before starting to process the channel list request
		private void RaiseChannelListRequestStartedEvent(string unlockCode) {
			if (ChannelListRequestStartedEvent != null) {
				ChannelListRequestStartedEvent(unlockCode);
			}
		}

		public event ChannelListRequestProgressDelegate ChannelListRequestProgressEvent;  // triggered when progress changes
		private void RaiseChannelListRequestProgressEvent(string unlockCode, float progress) {
			if (ChannelListRequestProgressEvent != null) {
				ChannelListRequestProgressEvent(unlockCode, progress);
			}
		}

		public event ChannelListRequestResponseDelegate ChannelListResponseEvent;		//triggered when channel list response is available - result may be error or success or 'not modified'
		private void RaiseChannelListResponseEvent(string unlockCode, belmevel.Internal.IChannelListResponse response) {
			if (ChannelListResponseEvent != null) {
				ChannelListResponseEvent(unlockCode, response);
			}
		}

		public bool IsRequesting { get { return requestOp != null; } }
#endregion IChannelListBridgeStatus

		bool shouldRequestChannelList = false;
		belmevel.Internal.IChannelListRequestOp requestOp = null;

#region UnityEvents
		// Use this for initialization
		void Start(){
			Debug.Log("Start".InRichColor(Color.yellow));
		}

		// Update is called once per frame
		void Update () {
			// While the document is not ready, a pending request flag stays set and is acted on
			// later.
			if (!ARPCoherentControllerManager.SharedInstance.DocumentReady) { return; }	// do nothing until document is ready!
			
			if (this.requestOp != null) {		// channel list request in progress
				// MoveNext returning false means the op is finished. The response is raised before
				// requestOp is cleared, so handlers still see IsRequesting as true.
				if (!requestOp.MoveNext()) {	// channel list request done
					RaiseChannelListResponseEvent(requestOp.UnlockCode, requestOp.Response);
					requestOp = null;
				}
				else {
					RaiseChannelListRequestProgressEvent(requestOp.UnlockCode, requestOp.Progress);
				}
				// A request asked for during an active one starts no earlier than the frame after
				// this one ends.
				return;
			}

			if (this.shouldRequestChannelList) {
				this.shouldRequestChannelList = false;
				PerformRequestChannelList();
			}
		}
#endregion UnityEvents

#region ARProxy Interaction
		/// <summary>
		/// Repeated calls before the next Update collapse into a single request.
		/// </summary>
		public void RequestChannelList() {
			this.shouldRequestChannelList = true;	// actual execution will be during update so we can perform callbacks
		}
#endregion ARProxy Interaction

#region Implementation
		void PerformRequestChannelList() {
			// The started event is raised after requestOp is set, so handlers see IsRequesting as
			// true.
			this.requestOp = new ChannelListRequestOp(ARPAuthHelper.AuthPrefs, BelmevelResources.SharedInstance.SyncUtil);
			RaiseChannelListRequestStartedEvent(requestOp.UnlockCode);
		}
		#endregion Implementation
	}
}
