using UnityEngine;

namespace Zenvoro.AR
{
	public delegate void ARModuleDelegate(IARModule module);
	public delegate void ARModuleTrackableDelegate(IARModule module, IARTrackable trackable);
	
	/// <summary>
	/// A unit of AR content that a manager drives through load, start, end and unload, with one
	/// event per stage.
	/// </summary>
	public interface IARModule
	{
		event ARModuleDelegate ModuleLoadedEvent;
		event ARModuleDelegate ModuleStartedEvent;
		event ARModuleDelegate ModuleEndedEvent;
		event ARModuleDelegate ModuleUnloadedEvent;
		
		event ARModuleTrackableDelegate TrackingFoundEvent;	
		event ARModuleTrackableDelegate TrackingLostEvent;	

		//Can this module handle this trackable
		bool CanHandleTrackable(IARTrackable trackable);
		
		//Tell the module to do its loading here
		void LoadModule();
		
		//When your tasks have loaded, start your module
		//Tell the manager to start the next module
		void StartModule();
		
		//Is your module finished? Notify the manager and it will stop your module
		//Tell the manager your module has ended with EndCurrentModule()
		void EndModule();
		
		void UnloadModule();
		
		
		bool IsLoading {get;}
		bool IsLoaded {get;}
		float LoadProgress {get;}
		
		bool IsUnloading {get;}
		bool IsUnloaded {get;}
		float UnloadProgress {get;}
		

		/// <summary>
		/// TrackingFound and TrackingLost are the calls matched by TrackingFoundEvent and
		/// TrackingLostEvent.
		/// </summary>
		void TrackingFound(IARTrackable trackable);
		void TrackingLost(IARTrackable trackable);

		/// <summary>
		/// ShouldEnd and CanBeReplacedByOtherModule are read-only here, so only the module decides
		/// them.
		/// </summary>
		bool ShouldEnd {get;}
		bool CanBeReplacedByOtherModule {get;}
	}
}
