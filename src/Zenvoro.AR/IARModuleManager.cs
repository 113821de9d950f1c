using UnityEngine;

namespace Zenvoro.AR
{
	/// <summary>
	/// Carries the manager that raised the event.
	/// </summary>
	public delegate void ARModuleManagerDelegate(IARModuleManager mm);
	public delegate void ARTrackableDelegate(IARTrackable trackable);
	/// <summary>
	/// A read-only view of a manager: its events and state, with no way to change it.
	/// </summary>
	public interface IARModuleManagerStatus
	{
		//events
		event ARModuleManagerDelegate ManagerActivatedEvent;
		event ARModuleManagerDelegate ManagerDeactivatedEvent;
		
		event ARModuleDelegate CurrentModuleChangedEvent;
		
		event ARTrackableDelegate TrackableFoundEvent;
		event ARTrackableDelegate TrackableLostEvent;
		
		event ARModuleDelegate ModuleLoadedEvent;
		event ARModuleDelegate ModuleStartedEvent;
		event ARModuleDelegate ModuleEndedEvent;
		event ARModuleDelegate ModuleUnloadedEvent;

		
		//state query
		bool IsActive {get;}
		
		bool HasCurrentModule {get;}
		bool IsTracking {get;}

		IARModule CurrentModule {get;}	
		IARTrackable CurrentTrackable {get;}		
		
		IARModule[] Modules {get;}
		
		bool IsLoadingModule {get;}
		bool IsUnloadingModule {get;}

		float ModuleLoadProgress {get;}
		float ModuleUnloadProgress {get;}
		
		
	}
	/// <summary>
	/// Adds control over activation, the module list and trackable found and lost reports.
	/// </summary>
	public interface IARModuleManager : IARModuleManagerStatus	{
		
		void Activate();
		void Deactivate();
		
		//manage modules
		void AddModule(IARModule module);
		void RemoveModule(IARModule module);
		
		
		//going to stop the current module
		//progress to the next module if available
		//if no module is available, stop tracking events are generated...
		void EndCurrentModule(bool stopUpcomingModules);
		
		//found a trackable
		//will find the module to run it (if there isn't a module currently running trackables)
		void TrackableFound(IARTrackable trackable);
		
		//lost this trackable, from the module
		void TrackableLost(IARTrackable trackable);
		
		
	}

}
