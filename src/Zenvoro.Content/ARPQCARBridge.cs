/*
 * Keeps a registry of ITarget objects and two pointers into it: the target whose marker is tracked
 * now and the target whose module (scene) is current. The AR layer reports trackables through the
 * Notify methods, which map them to targets by ID and ignore those with no registered match, while
 * scene start and finish reports move the module target by RelevantContentName. At most one target
 * is in trigger mode; any other registered target counts as in tracking mode. Module target
 * changes go through SetCurrentModuleTarget so listeners get the new and previous target.
 */
using System.Collections.Generic;
using Zenvoro.AR;

namespace Zenvoro.Content
{
	/// <summary>
	/// Keeps the AR targets of the loaded scenes and which of them is tracked now: the target of the marker in view,
	/// and the target whose scene (module) runs. A module's target gives way to a newly found one only when its rules allow.
	/// </summary>
	public class ARPQCARBridge : IARPQCARBridgeController
	{
		/// <summary>
		/// Created on first access; SharedInstance and SharedController both return this same
		/// object.
		/// </summary>
		private static ARPQCARBridge sharedBridge;

		private readonly List<ITarget> targets = new List<ITarget>();
		/// <summary>
		/// The one target in trigger mode, or null.
		/// </summary>
		private ITarget triggerModeTarget;

		public static IARPQCARBridge SharedInstance
		{
			get { return Shared; }
		}

		public static IARPQCARBridgeController SharedController
		{
			get { return Shared; }
		}

		private static ARPQCARBridge Shared
		{
			get
			{
				if (sharedBridge == null)
				{
					sharedBridge = new ARPQCARBridge();
				}
				return sharedBridge;
			}
		}

		#region IARPQCARBridge implementation

		public event TrackingDelegate TrackingStartedEvent;
		public event TrackingDelegate TrackingFoundEvent;
		public event TrackingDelegate TrackingLostEvent;

		public event TargetChangedDelegate CurrentModuleTargetChangedEvent;

		public event TargetStateDelegate TrackingModeActivatedEvent;
		public event TargetStateDelegate TriggerModeActivatedEvent;
		public event TargetStateDelegate TrackingModeResetEvent;

		public event TrackingModeChangedDelegate TrackingModeChangedEvent;

		public bool HasTarget(IARTrackable forTrackable)
		{
			return TargetForTrackable(forTrackable) != null;
		}

		public bool HasTarget(string markerName)
		{
			return TargetForName(markerName) != null;
		}

		public ITarget TargetForTrackable(IARTrackable trackable)
		{
			// Matched by trackable ID, not by reference; with duplicate IDs the first registered
			// target is returned.
			return trackable == null ? null : targets.Find(t => t.ID == trackable.ID);
		}

		public ITarget TargetForName(string markerName)
		{
			return targets.Find(t => t.Name == markerName);
		}

		public ITarget[] Targets
		{
			get { return targets.ToArray(); }
		}

		public string[] TargetNames
		{
			get { return targets.ConvertAll(t => t.Name).ToArray(); }
		}

		public ITarget CurrentTrackingTarget { get; private set; }

		public ITarget CurrentModuleTarget { get; private set; }

		public bool TargetIsInTriggerMode(ITarget target)
		{
			return target != null && target == triggerModeTarget;
		}

		public bool TargetIsInTrackingMode(ITarget target)
		{
			return target != null && targets.Contains(target) && target != triggerModeTarget;
		}

		#endregion

		#region IARPQCARBridgeController implementation

		public void ClearTargets()
		{
			// Removes over a copy because RemoveTarget changes the list; going through
			// RemoveTarget also clears the pointers and raises the module change event.
			RemoveTargets(targets.ToArray());
		}

		public void AddTarget(ITarget target)
		{
			if (target != null && !targets.Contains(target))
			{
				targets.Add(target);
			}
		}

		public void AddTargets(params ITarget[] toAdd)
		{
			foreach (ITarget target in toAdd)
			{
				AddTarget(target);
			}
		}

		public void RemoveTarget(ITarget target)
		{
			// Null and unregistered targets are ignored, so no pointer is cleared and no event
			// fires.
			if (!targets.Remove(target))
			{
				return;
			}
			if (triggerModeTarget == target)
			{
				triggerModeTarget = null;
			}
			if (CurrentTrackingTarget == target)
			{
				CurrentTrackingTarget = null;
			}
			if (CurrentModuleTarget == target)
			{
				SetCurrentModuleTarget(null);
			}
		}

		public void RemoveTargets(params ITarget[] toRemove)
		{
			foreach (ITarget target in toRemove)
			{
				RemoveTarget(target);
			}
		}

		public void NotifyTrackingStarted(IARTrackable trackable)
		{
			ITarget target = TargetForTrackable(trackable);
			if (target != null && TrackingStartedEvent != null)
			{
				TrackingStartedEvent(target, trackable);
			}
		}

		public void NotifyTrackingFound(IARTrackable trackable)
		{
			ITarget target = TargetForTrackable(trackable);
			if (target == null)
			{
				return;
			}

			CurrentTrackingTarget = target;
			ITarget moduleTarget = CurrentModuleTarget;
			// The found target becomes the module target when none is set, or when the current one
			// has no rules or rules that let another module replace it; if module A cannot be
			// replaced, finding B only updates CurrentTrackingTarget, and finding A again raises
			// no change.
			if (moduleTarget == null || (moduleTarget != target && (moduleTarget.CurrentRules == null || moduleTarget.CurrentRules.CanBeReplacedByOtherModule)))
			{
				SetCurrentModuleTarget(target);
			}

			if (TrackingFoundEvent != null)
			{
				TrackingFoundEvent(target, trackable);
			}
		}

		public void NotifyTrackingLost(IARTrackable trackable)
		{
			ITarget target = TargetForTrackable(trackable);
			if (target == null)
			{
				return;
			}

			if (CurrentTrackingTarget == target)
			{
				CurrentTrackingTarget = null;
			}
			// Losing tracking clears the module target only when its rules ask for it; a target
			// without rules stays current.
			if (CurrentModuleTarget == target && target.CurrentRules != null && target.CurrentRules.DeactivateOnTrackingLost)
			{
				SetCurrentModuleTarget(null);
			}

			if (TrackingLostEvent != null)
			{
				TrackingLostEvent(target, trackable);
			}
		}

		public void NotifySceneStarted(string sceneID)
		{
			ITarget target = targets.Find(t => t.RelevantContentName == sceneID);
			// An unknown scene changes nothing, and no change event fires for a target that is
			// already the module target.
			if (target != null && CurrentModuleTarget != target)
			{
				SetCurrentModuleTarget(target);
			}
		}

		public void NotifySceneFinished(string sceneID)
		{
			if (CurrentModuleTarget != null && CurrentModuleTarget.RelevantContentName == sceneID)
			{
				SetCurrentModuleTarget(null);
			}
		}

		public bool ActivateTargetTriggerMode(ITarget target)
		{
			if (target == null || !targets.Contains(target))
			{
				return false;
			}
			// Trigger mode moves to this target; a previous trigger target gets no event of its
			// own.
			triggerModeTarget = target;
			RaiseTargetEvent(TriggerModeActivatedEvent, target);
			RaiseTrackingModeChangedEvent(target);
			return true;
		}

		public bool ActivateTargetTrackingMode(ITarget target)
		{
			if (target == null || !targets.Contains(target))
			{
				return false;
			}
			if (triggerModeTarget == target)
			{
				triggerModeTarget = null;
			}
			RaiseTargetEvent(TrackingModeActivatedEvent, target);
			RaiseTrackingModeChangedEvent(target);
			return true;
		}

		public bool ResetTargetTrackingMode(ITarget target)
		{
			if (target == null || !targets.Contains(target))
			{
				return false;
			}
			if (triggerModeTarget == target)
			{
				triggerModeTarget = null;
			}
			// Unlike ActivateTargetTrackingMode, this also resets the target's rules.
			target.ResetCurrentRules();
			RaiseTargetEvent(TrackingModeResetEvent, target);
			RaiseTrackingModeChangedEvent(target);
			return true;
		}

		#endregion

		private void SetCurrentModuleTarget(ITarget target)
		{
			ITarget prevTarget = CurrentModuleTarget;
			CurrentModuleTarget = target;
			if (CurrentModuleTargetChangedEvent != null)
			{
				// Listeners get the new target first and the previous one second; either may be
				// null.
				CurrentModuleTargetChangedEvent(target, prevTarget);
			}
		}

		private static void RaiseTargetEvent(TargetStateDelegate targetEvent, ITarget target)
		{
			if (targetEvent != null)
			{
				targetEvent(target);
			}
		}

		private void RaiseTrackingModeChangedEvent(ITarget target)
		{
			if (TrackingModeChangedEvent != null)
			{
				TrackingModeChangedEvent(target);
			}
		}
	}
}
