/*
 * Declares basic modules that can be activated and deactivated, and loader modules that also go
 * through initialisation, content loading and the reverse of each. Loader modules expose state
 * flags and a progress value for every phase, plus will, done and failed events per phase. Failure
 * events carry the exception behind them.
 */
using eldalio.Operations;
using System.Collections;
using System;

namespace eldalio.Modules {
	public delegate void ILoaderModuleDelegate(ILoaderModule module);

	public delegate void ILoaderModuleErrorDelegate(ILoaderModule module, Exception ex);

	public interface IBasicModule {
	  bool ModuleIsActive { get; }

	  void ActivateModule();

	  void DeactivateModule();
	}

	public interface ILoaderModule : IBasicModule {
	  bool IsInitialising { get; }

	  bool IsUninitialising { get; }

	  bool IsInitialised { get; }

	  bool IsUninitialised { get; }

	  float InitialisationProgress { get; }

	  float UninitialisationProgress { get; }
  
	  bool IsLoadingContent { get; }

	  bool IsUnloadingContent { get; }

	  bool ContentLoaded { get; }

	  bool ContentUnloaded { get; }

	  float ContentLoadProgress { get; }

	  float ContentUnloadProgress { get; }

	  event ILoaderModuleDelegate ModuleWillInitEvent;

	  event ILoaderModuleDelegate ModuleInitedEvent;

	  event ILoaderModuleErrorDelegate ModuleInitFailedEvent;

	  event ILoaderModuleDelegate ModuleWillUninitEvent;

	  event ILoaderModuleDelegate ModuleUninitedEvent;

	  event ILoaderModuleErrorDelegate ModuleUninitFailedEvent;

	  event ILoaderModuleDelegate ModuleWillLoadContentEvent;

	  event ILoaderModuleDelegate ModuleContentLoadedEvent;

	  event ILoaderModuleErrorDelegate ModuleContentLoadFailedEvent;

	  event ILoaderModuleDelegate ModuleWillUnloadContentEvent;

	  event ILoaderModuleDelegate ModuleContentUnloadedEvent;

	  event ILoaderModuleErrorDelegate ModuleContentUnloadFailedEvent;

	  void LoadContent();

	  /// <summary>
	  /// Takes an arbitrary object as the content to load.
	  /// </summary>
	  void LoadContent(object contentToLoad);

	  void UnloadContent();
	}
}
