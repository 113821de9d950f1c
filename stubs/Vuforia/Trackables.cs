// Part of the stand-in for the Vuforia SDK: trackables, their event handlers, data sets and the object
// tracker. The tracker exists only once Vuforia has initialised, which never happens here, so the tracker
// manager has no tracker to give and no data set is ever loaded.
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
    public interface Trackable
    {
        int ID { get; }
        string Name { get; }
    }

    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public class TrackableBehaviour : MonoBehaviour
    {
        private readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();

        public enum Status
        {
            UNKNOWN = 0,
            DETECTED = 2,
            TRACKED = 3,
            EXTENDED_TRACKED = 4
        }

        public string TrackableName { get; protected set; }

        public Trackable Trackable { get; protected set; }

        public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            if (!handlers.Contains(handler))
            {
                handlers.Add(handler);
            }
        }

        public bool UnregisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            return handlers.Remove(handler);
        }
    }

    public class DataSet
    {
        private readonly List<Trackable> trackables = new List<Trackable>();

        // Reads a data set's XML and DAT files; without Vuforia nothing can be read.
        public bool Load(string path, VuforiaUnity.StorageType storageType)
        {
            return false;
        }

        public bool Contains(Trackable trackable)
        {
            return trackables.Contains(trackable);
        }
    }

    public abstract class Tracker
    {
    }

    public class ObjectTracker : Tracker
    {
        private readonly List<DataSet> dataSets = new List<DataSet>();
        private readonly List<DataSet> activeDataSets = new List<DataSet>();

        public DataSet CreateDataSet()
        {
            DataSet dataSet = new DataSet();
            dataSets.Add(dataSet);
            return dataSet;
        }

        public bool ActivateDataSet(DataSet dataSet)
        {
            if (!dataSets.Contains(dataSet))
            {
                return false;
            }
            if (!activeDataSets.Contains(dataSet))
            {
                activeDataSets.Add(dataSet);
            }
            return true;
        }

        public bool DeactivateDataSet(DataSet dataSet)
        {
            return activeDataSets.Remove(dataSet);
        }

        public bool DestroyDataSet(DataSet dataSet, bool destroyTrackables)
        {
            activeDataSets.Remove(dataSet);
            return dataSets.Remove(dataSet);
        }

        public IEnumerable<DataSet> GetActiveDataSets()
        {
            return activeDataSets.ToArray();
        }

        public IEnumerable<DataSet> GetDataSets()
        {
            return dataSets.ToArray();
        }
    }

    public class TrackerManager
    {
        private static readonly TrackerManager instance = new TrackerManager();

        public static TrackerManager Instance
        {
            get { return instance; }
        }

        // Trackers are made by Vuforia's initialisation; there are none here.
        public T GetTracker<T>() where T : Tracker
        {
            return null;
        }
    }
}
