/*
 * Registers with the TrackableBehaviour on its own object in Start and unregisters in OnDestroy.
 * In between, each status change is reduced to found or not found, and only a change of that state
 * reaches the bridge, with this component as the IARTrackable.
 */
using UnityEngine;
using Vuforia;
using Zenvoro.Content;

namespace Zenvoro.AR.Controllers
{
	/// <summary>
	/// Put beside a Vuforia trackable: tells the ARP QCAR bridge when the trackable is found and lost.
	/// </summary>
	public class ARModuleTrackableEventHandler : MonoBehaviour, ITrackableEventHandler, IARTrackable
	{
		private TrackableBehaviour trackableBehaviour;

		#region IARTrackable implementation

		public string ID
		{
			// Null while the behaviour has no Trackable yet; otherwise the numeric Vuforia ID
			// turned into a string.
			get { return trackableBehaviour.Trackable == null ? null : trackableBehaviour.Trackable.ID.ToString(); }
		}

		public string Name
		{
			get { return trackableBehaviour.TrackableName; }
		}

		public GameObject GameObject
		{
			get { return gameObject; }
		}

		#endregion

		void Start()
		{
			trackableBehaviour = GetComponent<TrackableBehaviour>();
			if (trackableBehaviour != null)
			{
				trackableBehaviour.RegisterTrackableEventHandler(this);
			}
		}

		void OnDestroy()
		{
			if (trackableBehaviour != null)
			{
				trackableBehaviour.UnregisterTrackableEventHandler(this);
			}
		}

		public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
		{
			bool wasFound = IsFound(previousStatus);
			bool isFound = IsFound(newStatus);
			// Moving between two found states, for example TRACKED to EXTENDED_TRACKED, sends
			// nothing; only crossing between found and not found sends a notice.
			if (isFound && !wasFound)
			{
				ARPQCARBridge.SharedController.NotifyTrackingFound(this);
			}
			else if (!isFound && wasFound)
			{
				ARPQCARBridge.SharedController.NotifyTrackingLost(this);
			}
		}

		private static bool IsFound(TrackableBehaviour.Status status)
		{
			// Every other status counts as not found.
			return status == TrackableBehaviour.Status.DETECTED
				|| status == TrackableBehaviour.Status.TRACKED
				|| status == TrackableBehaviour.Status.EXTENDED_TRACKED;
		}
	}
}
