namespace Zenvoro.Content
{
	/// <summary>
	/// Three delegate shapes: content load, content unload and whole-scene unload, each with its
	/// own args type.
	/// </summary>
	public delegate void ARPSceneControllerContentLoadDelegate(IARPSceneController controller, ARPSceneControllerContentLoadEventArgs args);
	public delegate void ARPSceneControllerContentUnloadDelegate(IARPSceneController controller, ARPSceneControllerContentUnloadEventArgs args);
	public delegate void ARPSceneControllerUnloadDelegate(IARPSceneController controller, ARPSceneControllerUnloadEventArgs args);
	
	public interface IARPSceneController
	{
		//load events
		event ARPSceneControllerContentLoadDelegate SceneContentLoadStartedEvent;
		/// <summary>
		/// Failure shares the delegate with start, progress and finish, so the args type must carry
		/// the detail for all four.
		/// </summary>
		event ARPSceneControllerContentLoadDelegate SceneContentLoadFailedEvent;
		event ARPSceneControllerContentLoadDelegate SceneContentLoadProgressEvent;
		event ARPSceneControllerContentLoadDelegate SceneContentLoadFinishedEvent;
		
		//content unload events
		event ARPSceneControllerContentUnloadDelegate SceneContentUnloadStartedEvent;
		event ARPSceneControllerContentUnloadDelegate SceneContentUnloadFailedEvent;
		event ARPSceneControllerContentUnloadDelegate SceneContentUnloadProgressEvent;
		event ARPSceneControllerContentUnloadDelegate SceneContentUnloadFinishedEvent;
		
		//Scene unload events
		event ARPSceneControllerUnloadDelegate UnloadStartedEvent;
		event ARPSceneControllerUnloadDelegate UnloadFailedEvent;
		event ARPSceneControllerUnloadDelegate UnloadProgressEvent;
		event ARPSceneControllerUnloadDelegate UnloadFinishedEvent;
		
		
		
		IARPScenePlayer Player {get;}
		
		//Get all Scene Content;
		ISceneContent[] GetAllContent();
			

		//add content if not already present
		bool AddContent(ISceneContent content);
		
		//remove content if present
		bool RemoveContent(ISceneContent content);
		
		//add a config to this scene
		bool AddConfig(IContentConfig config);
		/// <summary>
		/// Nullable startLoading gives three choices, where the single-argument overload takes
		/// none.
		/// </summary>
		bool AddConfig(IContentConfig config, bool? startLoading);
		
		//remove a config from this scene
		bool RemoveConfig(IContentConfig config);
		
		
		//Start loading a config, by the content config that is passed to the ARP instance
		bool StartLoadingContent(IContentConfig forConfig);
		/// <summary>
		/// Loading by name is an alternative to passing the config object itself.
		/// </summary>
		bool StartLoadingContent(string withName); 
		
		//unload the content and systems of the scene
		void Unload();
		
		
		//status
		bool IsUnloading {get;}
		bool IsUnloaded {get;} 
		/// <summary>
		/// Unload state is given both as flags and as progress, alongside UnloadProgressEvent.
		/// </summary>
		float UnloadProgress {get;}
	}	
}
