/*
 * Wraps Vuforia's ObjectTracker behind one lazily made shared instance. The tracker is fetched
 * anew on each call; when it is missing, each operation returns null, false or an empty array.
 * Events are raised only after the tracker reports success. Loading creates and then loads a set,
 * activating can first deactivate the others, and destroying deactivates first. Trackable lookups
 * scan the scene's TrackableBehaviours, and the handler methods attach components to them.
 */
using System.Collections.Generic;
using UnityEngine;
using Vuforia;

namespace Zenvoro.AR.QCAR
{
	/// <summary>
	/// Loads, activates and destroys Vuforia data sets on the object tracker, and finds their trackables.
	/// </summary>
	public class DataSetHelper : IDataSetHelper
	{
		private static IDataSetHelper sharedInstance;

		public static IDataSetHelper SharedInstance
		{
			get
			{
				if (sharedInstance == null)
				{
					sharedInstance = new DataSetHelper();
				}
				return sharedInstance;
			}
		}

		public event StandardDataSetDelegate DataSetLoadedEvent;
		public event StandardDataSetDelegate DataSetActivatedEvent;
		public event StandardDataSetDelegate DataSetDeactivatedEvent;
		public event StandardDataSetDelegate DataSetDestroyedEvent;

		/// <summary>
		/// Fetched on every call and null when Vuforia has no object tracker, so every caller
		/// checks it first.
		/// </summary>
		private static ObjectTracker Tracker
		{
			get { return TrackerManager.Instance.GetTracker<ObjectTracker>(); }
		}

		public DataSet LoadDataSetAtPath(string xmlFilePath, out string errorMsg, VuforiaUnity.StorageType pathType = VuforiaUnity.StorageType.STORAGE_ABSOLUTE)
		{
			ObjectTracker tracker = Tracker;
			if (tracker == null)
			{
				errorMsg = "Vuforia has no object tracker; it has not initialised.";
				return null;
			}

			DataSet dataSet = tracker.CreateDataSet();
			if (!dataSet.Load(xmlFilePath, pathType))
			{
				// A set that fails to load is destroyed again so it does not linger on the
				// tracker; no event is raised for it.
				tracker.DestroyDataSet(dataSet, false);
				errorMsg = "Unable to load the data set at: " + xmlFilePath;
				return null;
			}

			errorMsg = null;
			Raise(DataSetLoadedEvent, dataSet);
			return dataSet;
		}

		public bool ActivateDataSet(DataSet toActivate, bool deactivateOtherDataSets)
		{
			ObjectTracker tracker = Tracker;
			if (tracker == null || toActivate == null)
			{
				return false;
			}
			if (deactivateOtherDataSets)
			{
				// Walks a copied array taken before any change, so deactivating inside the loop
				// does not alter the sequence being walked.
				foreach (DataSet dataSet in GetActiveDataSets())
				{
					// The target is left alone if it is already active, so it is never reported as
					// deactivated only to be activated again.
					if (dataSet != toActivate)
					{
						DeactivateDataSet(dataSet);
					}
				}
			}
			if (!tracker.ActivateDataSet(toActivate))
			{
				return false;
			}
			Raise(DataSetActivatedEvent, toActivate);
			return true;
		}

		public bool DeactivateDataSet(DataSet dataSet)
		{
			ObjectTracker tracker = Tracker;
			if (tracker == null || dataSet == null || !tracker.DeactivateDataSet(dataSet))
			{
				return false;
			}
			Raise(DataSetDeactivatedEvent, dataSet);
			return true;
		}

		public bool DeactivateAllActiveDataSets()
		{
			bool allDeactivated = true;
			foreach (DataSet dataSet in GetActiveDataSets())
			{
				// &= keeps the loop going after a failure, so every set is tried; with three sets
				// where the second fails, the third is still tried and false is returned.
				allDeactivated &= DeactivateDataSet(dataSet);
			}
			return allDeactivated;
		}

		public bool DestroyDataSet(DataSet dataSet, bool destroyTrackables)
		{
			ObjectTracker tracker = Tracker;
			if (tracker == null || dataSet == null)
			{
				return false;
			}
			// Its result is ignored, so destruction goes ahead even when the set was not active or
			// could not be deactivated.
			DeactivateDataSet(dataSet);
			if (!tracker.DestroyDataSet(dataSet, destroyTrackables))
			{
				return false;
			}
			Raise(DataSetDestroyedEvent, dataSet);
			return true;
		}

		public bool DestroyAllInactiveDataSets(bool destroyTrackables)
		{
			bool allDestroyed = true;
			foreach (DataSet dataSet in GetInactiveDataSets())
			{
				// Same pattern as deactivation: every inactive set is tried, and one failure makes
				// the whole result false.
				allDestroyed &= DestroyDataSet(dataSet, destroyTrackables);
			}
			return allDestroyed;
		}

		public DataSet[] GetActiveDataSets()
		{
			ObjectTracker tracker = Tracker;
			return tracker == null ? new DataSet[0] : new List<DataSet>(tracker.GetActiveDataSets()).ToArray();
		}

		public DataSet[] GetInactiveDataSets()
		{
			ObjectTracker tracker = Tracker;
			if (tracker == null)
			{
				return new DataSet[0];
			}
			List<DataSet> inactive = new List<DataSet>(tracker.GetDataSets());
			// Uses the active list's Contains as the predicate, leaving all of the tracker's sets
			// minus the active ones.
			inactive.RemoveAll(new List<DataSet>(tracker.GetActiveDataSets()).Contains);
			return inactive.ToArray();
		}

		public TrackableBehaviour[] GetTrackableBehavioursInDataSet(DataSet fromDataSet)
		{
			List<TrackableBehaviour> found = new List<TrackableBehaviour>();
			if (fromDataSet != null)
			{
				// FindObjectsOfType returns only active objects, so trackables on inactive objects
				// are not found; those with no Trackable yet are skipped.
				foreach (TrackableBehaviour behaviour in Object.FindObjectsOfType<TrackableBehaviour>())
				{
					if (behaviour.Trackable != null && fromDataSet.Contains(behaviour.Trackable))
					{
						found.Add(behaviour);
					}
				}
			}
			return found.ToArray();
		}

		public T AddEventHandler<T>(TrackableBehaviour toTrackable, bool addIfDifferentHandlerExists) where T : Component, ITrackableEventHandler
		{
			if (toTrackable == null)
			{
				return null;
			}
			// An existing handler of type T is returned as is, so repeated calls never stack
			// copies.
			T handler = toTrackable.GetComponent<T>();
			if (handler != null)
			{
				return handler;
			}
			// With the flag false, any other ITrackableEventHandler on the object blocks the add,
			// and null is returned.
			if (!addIfDifferentHandlerExists && toTrackable.GetComponent<ITrackableEventHandler>() != null)
			{
				return null;
			}
			return toTrackable.gameObject.AddComponent<T>();
		}

		public T[] AddEventHandlers<T>(DataSet toTrackablesInDataSet, bool addIfDifferentHandlerExists) where T : Component, ITrackableEventHandler
		{
			List<T> handlers = new List<T>();
			foreach (TrackableBehaviour trackable in GetTrackableBehavioursInDataSet(toTrackablesInDataSet))
			{
				T handler = AddEventHandler<T>(trackable, addIfDifferentHandlerExists);
				// Blocked trackables give null and are left out, so the array can be shorter than
				// the data set's trackable count.
				if (handler != null)
				{
					handlers.Add(handler);
				}
			}
			return handlers.ToArray();
		}

		private static void Raise(StandardDataSetDelegate dataSetEvent, DataSet dataSet)
		{
			if (dataSetEvent != null)
			{
				dataSetEvent(dataSet);
			}
		}
	}
}
