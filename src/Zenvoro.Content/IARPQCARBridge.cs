/*
 * Declares a read side and a controlling side that map AR trackables to ITarget objects.
 * IARPQCARBridge looks up targets by trackable or by marker name, lists the targets and their
 * names, and raises events for tracking, current-target changes and mode changes.
 * IARPQCARBridgeController extends it with ways to edit the target list. Its Notify methods feed
 * tracking and scene start or finish into the bridge, and its Activate and Reset calls move a
 * target between trigger mode and tracking mode.
 */
using UnityEngine;

using Zenvoro.AR;

namespace Zenvoro.Content
{

	public interface IARPQCARBridge
	{
		event TrackingDelegate TrackingStartedEvent;
		event TrackingDelegate TrackingFoundEvent;
		event TrackingDelegate TrackingLostEvent;
		
		
		event TargetChangedDelegate CurrentModuleTargetChangedEvent;
		
		event TargetStateDelegate TrackingModeActivatedEvent;
		event TargetStateDelegate TriggerModeActivatedEvent;
		event TargetStateDelegate TrackingModeResetEvent;
		
		event TrackingModeChangedDelegate TrackingModeChangedEvent;
		
		
		
		
		
		
		
		//Target queries
		bool HasTarget(IARTrackable forTrackable);
		bool HasTarget(string markerName);
		
		ITarget TargetForTrackable(IARTrackable trackable);
		ITarget TargetForName(string markerName);
		
		ITarget[] Targets {get;}
		
		string[] TargetNames {get;}
		
		ITarget CurrentTrackingTarget {get;}
		ITarget CurrentModuleTarget {get;}
		
		/// <summary>
		/// Trigger mode and tracking mode are queried by two separate calls, each for one target.
		/// </summary>
		bool TargetIsInTriggerMode(ITarget target); 
		bool TargetIsInTrackingMode(ITarget target);

		
	}
	
	
	
	public interface IARPQCARBridgeController : IARPQCARBridge
	{		
		void ClearTargets();
		
		void AddTarget(ITarget target);
		void AddTargets(params ITarget[] toAdd);
		
		void RemoveTarget(ITarget target);
		void RemoveTargets(params ITarget[] toRemove);
		
		
		void NotifyTrackingStarted(IARTrackable trackable);
			
		void NotifyTrackingFound(IARTrackable trackable);
		void NotifyTrackingLost(IARTrackable trackable);
		
		void NotifySceneStarted(string sceneID);
		void NotifySceneFinished(string sceneID);
		
		
		//only one target can be in triggering mode... changes the entire state of the tracker...
		bool ActivateTargetTriggerMode(ITarget target);
		
		bool ActivateTargetTrackingMode(ITarget target);
		
		
		bool ResetTargetTrackingMode(ITarget target);
	}
}
