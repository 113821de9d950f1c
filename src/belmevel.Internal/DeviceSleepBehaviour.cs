/*
 * Keeps the device awake while scene groups are loaded or syncing, and restores the system sleep
 * setting when a group unloads or a sync finishes or fails. It listens to static
 * `SceneEventBroadcaster` events and the view manager's viewer switches. Each change is applied
 * both to `Screen.sleepTimeout` and to Vuforia's sleep mode, and the last applied value is cached.
 */
using UnityEngine;
using Zenvoro.Content;
using Zenvoro.Content.ARP;
using Vuforia;

namespace belmevel.Internal
{
	public class DeviceSleepBehaviour : MonoBehaviour {
		public SceneViewerManager ViewManager;

		private bool? sleepTimeOutAllowed = null;
		/// <summary>
		/// The first read without a cached value derives it from `Screen.sleepTimeout` and applies
		/// it through the setter. Every set reapplies the value even when it is unchanged.
		/// </summary>
		public bool SleepTimeOutAllowed { get { if(!sleepTimeOutAllowed.HasValue) { SleepTimeOutAllowed = (Screen.sleepTimeout != SleepTimeout.NeverSleep); } return sleepTimeOutAllowed.Value; } set { SetSleepTimeOutAllowed(value); } }

		void Start() {
			RegisterListeners();
			// Forces the system sleep setting at start, whatever the screen was set to before.
			SleepTimeOutAllowed = true;
		}

		void OnEnable() {
			RegisterListeners();
		}

		void OnDisable() {
			UnregisterListeners();
		}

		void RegisterListeners() {
			// Unsubscribes first because both `OnEnable` and `Start` call this; Unity calls
			// `OnEnable` before `Start`, so without it every handler would be added twice.
			UnregisterListeners();

			if(ViewManager == null) {
				// Looked up only when none was assigned; if none is found, viewer switches are not
				// tracked.
				ViewManager = FindObjectOfType<SceneViewerManager>();
			}
			if(ViewManager != null) {
				ViewManager.ViewerSwitchedEvent += HandleViewerSwitchedEvent;
			}

			SceneEventBroadcaster.GroupUnloadedEvent += HandleGroupUnloadedEvent;
			SceneEventBroadcaster.GroupLoadedEvent += HandleGroupLoadedEvent;
			SceneEventBroadcaster.GroupSyncSequenceStartedEvent += HandleGroupSyncSequenceStartedEvent;
			SceneEventBroadcaster.GroupSyncSequenceFailedEvent += HandleGroupSyncSequenceFailedEvent;
			SceneEventBroadcaster.GroupSyncSequenceFinishedEvent += HandleGroupSyncSequenceFinishedEvent;
		}

		void UnregisterListeners() {
			if(ViewManager != null) {
				ViewManager.ViewerSwitchedEvent -= HandleViewerSwitchedEvent;
			}

			SceneEventBroadcaster.GroupUnloadedEvent -= HandleGroupUnloadedEvent;
			SceneEventBroadcaster.GroupLoadedEvent -= HandleGroupLoadedEvent;
			SceneEventBroadcaster.GroupSyncSequenceStartedEvent -= HandleGroupSyncSequenceStartedEvent;
			SceneEventBroadcaster.GroupSyncSequenceFailedEvent -= HandleGroupSyncSequenceFailedEvent;
			SceneEventBroadcaster.GroupSyncSequenceFinishedEvent -= HandleGroupSyncSequenceFinishedEvent;
		}

		void HandleGroupUnloadedEvent(string id, float seconds) {
			SleepTimeOutAllowed = true;
		}

		void HandleGroupLoadedEvent(string id, float seconds) {
			SleepTimeOutAllowed = false;
		}

		void HandleViewerSwitchedEvent(ISceneViewer viewer, bool newViewer) {
			if(!newViewer) {
				return;
			}
			// Only a new viewer triggers this, reapplying the cached value to both the screen and
			// Vuforia.
			SetSleepTimeOutAllowed(SleepTimeOutAllowed);
		}

		void HandleGroupSyncSequenceStartedEvent(string id) {
			SleepTimeOutAllowed = false;
		}

		void HandleGroupSyncSequenceFailedEvent(string id, string error) {
			SleepTimeOutAllowed = true;
		}

		void HandleGroupSyncSequenceFinishedEvent(string id, float seconds) {
			SleepTimeOutAllowed = true;
		}

		void SetSleepTimeOutAllowed(bool val) {
			if(val) {
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
				VuforiaRuntimeUtilities.ResetSleepMode();
			}
			else {
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
				VuforiaRuntimeUtilities.DisableSleepMode();
			}
			// Cached after both settings are applied, so the getter returns the last value set.
			sleepTimeOutAllowed = val;
		}
	}
}
