/*
 * Declares how Vuforia data sets are loaded from an XML path, switched between active and
 * inactive, destroyed, and given trackable event handlers. Each of these stages has a matching
 * event that carries the DataSet it affected. Listeners can use these events to follow a data set
 * through its lifecycle.
 */
using Vuforia;

namespace Zenvoro.AR.QCAR
{
	public delegate void StandardDataSetDelegate(DataSet dataSet);
	
	public interface IDataSetHelper
	{
		event StandardDataSetDelegate DataSetLoadedEvent;
		event StandardDataSetDelegate DataSetActivatedEvent;
		event StandardDataSetDelegate DataSetDeactivatedEvent;
		event StandardDataSetDelegate DataSetDestroyedEvent;
		
		/// <summary>
		/// A failed load is reported through errorMsg. If pathType is not given, the path is
		/// treated as an absolute storage path.
		/// </summary>
		DataSet LoadDataSetAtPath(string xmlFilePath, out string errorMsg, VuforiaUnity.StorageType pathType = VuforiaUnity.StorageType.STORAGE_ABSOLUTE);
		
		bool ActivateDataSet(DataSet toActivate, bool deactivateOtherDataSets);
		bool DeactivateDataSet(DataSet dataSet);
		
		bool DeactivateAllActiveDataSets();
		
		
		bool DestroyDataSet(DataSet dataSet, bool destroyTrackables);
		bool DestroyAllInactiveDataSets(bool destroyTrackables);
		
		
		DataSet[] GetActiveDataSets();
		DataSet[] GetInactiveDataSets();
	
		
		TrackableBehaviour[] GetTrackableBehavioursInDataSet(DataSet fromDataSet);
		
		
		//could result in more than one event handler per behaviour...
		T AddEventHandler<T>(TrackableBehaviour toTrackable, bool addIfDifferentHandlerExists) where T : UnityEngine.Component, ITrackableEventHandler;
		T[] AddEventHandlers<T>(DataSet toTrackablesInDataSet, bool addIfDifferentHandlerExists) where T : UnityEngine.Component, ITrackableEventHandler;
		
		
	}
}
