using eldalio.Operations;
using System;
using System.Collections;
using UnityEngine;

namespace eldalio.Modules
{
	/// <summary>
	/// Implementation of <see cref="ILoaderModule"/> as a MonoBehaviour
	/// </summary>
	public abstract class LoaderModuleBehaviour : MonoBehaviour, IBasicModule, ILoaderModule
	{
		/// <summary>
		/// <see cref="ILoaderModuleDelegate"/> object that will be called before operation state initialisation.
		/// </summary>
		/// <remarks>
		/// If the object is in an inactive state, this event will never be fired.
		/// </remarks>
		public event ILoaderModuleDelegate ModuleWillInitEvent;

		/// <summary>
		/// Event that will be called when operation state initialisation is successful.
		/// </summary>
		/// <remarks>
		/// If the object is in an inactive state, this event will never be fired.
		/// </remarks>
		public event ILoaderModuleDelegate ModuleInitedEvent;

		/// <summary>
		/// Event that will be called when operation state initialisation fails.
		/// </summary>
		/// <remarks>
		/// If the object is in an inactive state, this event will never be fired.
		/// </remarks>
		public event ILoaderModuleErrorDelegate ModuleInitFailedEvent;

		/// <summary>
		/// Event that will be called before operation state uninitialisation.
		/// </summary>
		/// <remarks>
		/// If the object is in an active state, this event will never be fired.
		/// </remarks>
		public event ILoaderModuleDelegate ModuleWillUninitEvent;

		/// <summary>
		/// Event that will be called when operation state uninitialisation is successful.
		/// </summary>
		/// <remarks>
		/// If the object is in an active state, this event will never be fired.
		/// </remarks>
		public event ILoaderModuleDelegate ModuleUninitedEvent;

		/// <summary>
		/// Event that will be called when operation state uninitialisation fails.
		/// </summary>
		/// <remarks>
		/// If the object is in an active state, this event will never be fired.
		/// </remarks>
		public event ILoaderModuleErrorDelegate ModuleUninitFailedEvent;

		/// <summary>
		/// Event that will be called before content load operation state.
		/// </summary>
		public event ILoaderModuleDelegate ModuleWillLoadContentEvent;

		/// <summary>
		/// Event that will be called when content load operation state is successful.
		/// </summary>
		public event ILoaderModuleDelegate ModuleContentLoadedEvent;

		/// <summary>
		/// Event that will be called when content load operation state fails.
		/// </summary>
		public event ILoaderModuleErrorDelegate ModuleContentLoadFailedEvent;

		/// <summary>
		/// Event that will be called before content unload operation state.
		/// </summary>
		public event ILoaderModuleDelegate ModuleWillUnloadContentEvent;

		/// <summary>
		/// Event that will be called when content unload operation state is successful.
		/// </summary>
		public event ILoaderModuleDelegate ModuleContentUnloadedEvent;

		/// <summary>
		/// Event that will be called when content unload operation state fails.
		/// </summary>
		public event ILoaderModuleErrorDelegate ModuleContentUnloadFailedEvent;

		protected LoaderModuleBehaviour()
			: base()
		{

		}

		/// <summary>
		/// All operations advance only here, one step per frame. An override of Update must call
		/// PumpLoadOperations, or nothing passes its first step.
		/// </summary>
		protected virtual void Update()
		{
			PumpLoadOperations();
		}

		/// <summary>
		/// Object set during the last <see cref="ILoaderModule.LoadContent(object)"/> operation
		/// </summary>
		/// <remarks>
		/// Will return <code>null</code> if no object has been set
		/// </remarks>
		protected virtual object ContentToLoad
		{
			get
			{
				return contentToLoad;
			}
		}

		/// <summary>
		/// Flag to indicate if or if not to unload content on module deactivation
		/// Always returns true
		/// </summary>
		protected virtual bool ShouldUnloadContentOnDeactivation
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Called during initialisation operation state. 
		/// </summary>
		/// <remarks>
		/// Will not be called in the event that the module has already been initialised.
		/// Should be overriden to provide specific initialisation logic, and implemented as an <see cref="System.Collections.IEnumerator"/>
		/// so that the operation does not block the main thread.
		/// Provide the <paramref name="progressCB"/> parameter with normalised values between 0.0f and 1.0f to indicate how long the 
		/// current stage has progressed.
		/// </remarks>
		/// <returns>
		/// An <see cref="System.Collections.IEnumerator"/> that performs the initialisation logic operation.
		/// </returns>
		protected virtual IEnumerator InitOperation(LoaderModuleProgressCB progressCB)
		{
			// A null return counts as immediate success. The same holds for every operation and
			// clean-up hook below.
			return null;
		}

		/// <summary>
		/// Called during uninitialisation operation state. 
		/// </summary>
		/// <remarks>
		/// Should be overriden to provide specific uninitialisation logic, and implemented as an <see cref="System.Collections.IEnumerator"/>
		/// so that the operation does not block the main thread.
		/// Provide the <paramref name="progressCB"/> parameter with normalised values between 0.0f and 1.0f to indicate how long the 
		/// current stage has progressed.
		/// </remarks>
		/// <returns>
		/// An <see cref="System.Collections.IEnumerator"/> that performs the uninitialisation logic operation.
		/// </returns>
		protected virtual IEnumerator UninitOperation(LoaderModuleProgressCB progressCB)
		{
			return null;
		}

		/// <summary>
		/// Called during clean up after <see cref="InitOperation(LoaderModuleProgressCB)"/> fails.
		/// </summary>
		/// <remarks>
		/// Will not be called in the event that the module has already been initialised or uninitialisation fails. Where an 
		/// exception has been thrown, will be called after capture of the exception, but prior to throwing via
		/// <see cref="ILoaderModule.ModuleInitFailedEvent"/>. 
		/// Should be overriden to provide specific clean up logic, and implemented as an <see cref="System.Collections.IEnumerator"/>
		/// so that the clean up operation does not block the main thread.
		/// </remarks>
		/// <returns>
		/// An <see cref="System.Collections.IEnumerator"/> that performs the clean up logic operation.
		/// </returns>
		protected virtual IEnumerator CleanupFailedInitOperation()
		{
			return null;
		}

		/// <summary>
		/// Called during clean up after <see cref="UninitOperation(LoaderModuleProgressCB)"/> fails.
		/// </summary>
		/// <remarks>
		/// Will not be called in the event that the module has already been uninitialised or initialisation fails. Where an 
		/// exception has been thrown, will be called after capture of the exception, but prior to throwing via
		/// <see cref="ILoaderModule.ModuleUninitFailedEvent"/>. 
		/// Should be overriden to provide specific clean up logic, and implemented as an <see cref="System.Collections.IEnumerator"/>
		/// so that the clean up operation does not block the main thread.
		/// </remarks>
		/// <returns>
		/// An <see cref="System.Collections.IEnumerator"/> that performs the clean up logic operation.
		/// </returns>
		protected virtual IEnumerator CleanupFailedUninitOperation()
		{
			return null;
		}

		/// <summary>
		/// Called during content loading operation state. 
		/// </summary>
		/// <remarks>
		/// Should be overriden to provide specific content loading logic, and implemented as an <see cref="System.Collections.IEnumerator"/>
		/// so that the operation does not block the main thread.
		/// 
		/// Provide the <paramref name="progressCB"/> parameter with normalised values between 0.0f and 1.0f to indicate how long the 
		/// current stage has progressed.
		/// </remarks>
		/// <returns>
		/// An <see cref="System.Collections.IEnumerator"/> that performs the content loading logic operation.
		/// </returns>
		protected virtual IEnumerator LoadOperation(LoaderModuleProgressCB progressCB)
		{
			return null;
		}

		/// <summary>
		/// Called during content unloading operation state. 
		/// </summary>
		/// <remarks>
		/// Should be overriden to provide specific content unloading logic, and implemented as an <see cref="System.Collections.IEnumerator"/>
		/// so that the operation does not block the main thread.
		/// 
		/// Provide the <paramref name="progressCB"/> parameter with normalised values between 0.0f and 1.0f to indicate how long the 
		/// current stage has progressed.
		/// </remarks>
		/// <returns>
		/// An <see cref="System.Collections.IEnumerator"/> that performs the content unloading logic operation.
		/// </returns>
		protected virtual IEnumerator UnloadOperation(LoaderModuleProgressCB progressCB)
		{
			return null;
		}

		/// <summary>
		/// Called during clean up after <see cref="LoadOperation(LoaderModuleProgressCB)"/> fails.
		/// </summary>
		/// <remarks>
		/// Where an 
		/// exception has been thrown, will be called after capture of the exception, but prior to throwing via
		/// <see cref="ILoaderModule.ModuleContentLoadFailedEvent"/>. 
		/// Should be overriden to provide specific clean up logic, and implemented as an <see cref="System.Collections.IEnumerator"/>
		/// so that the clean up operation does not block the main thread.
		/// </remarks>
		/// <returns>
		/// An <see cref="System.Collections.IEnumerator"/> that performs the clean up logic operation.
		/// </returns>
		protected virtual IEnumerator CleanupFailedLoadOperation()
		{
			return null;
		}

		/// <summary>
		/// Called during clean up after <see cref="UnloadOperation(LoaderModuleProgressCB)"/> fails.
		/// </summary>
		/// <remarks>
		/// Where an 
		/// exception has been thrown, will be called after capture of the exception, but prior to throwing via
		/// <see cref="ILoaderModule.ModuleContentUnloadFailedEvent"/>. 
		/// Should be overriden to provide specific clean up logic, and implemented as an <see cref="System.Collections.IEnumerator"/>
		/// so that the clean up operation does not block the main thread.
		/// </remarks>
		/// <returns>
		/// An <see cref="System.Collections.IEnumerator"/> that performs the clean up logic operation.
		/// </returns>
		protected virtual IEnumerator CleanupFailedUnloadOperation()
		{
			return null;
		}

		/// <summary>
		/// Returns <see cref="IBasicModule.ModuleIsActive"/>
		/// </summary>
		public bool ModuleIsActive
		{
			get
			{
				return isActive;
			}
		}

		/// <summary>
		/// Indicates if the module is currently performing the initialisation logic operation
		/// </summary>
		public bool IsInitialising
		{
			get
			{
				return initOp != null;
			}
		}

		/// <summary>
		/// Indicates if the module is currently performing the uninitialisation logic operation
		/// </summary>
		public bool IsUninitialising
		{
			get
			{
				return uninitOp != null;
			}
		}

		/// <summary>
		/// Indicates if the module has completed the initialisation logic operation successfully
		/// </summary>
		public bool IsInitialised
		{
			get
			{
				// isInitialised is null before the first run, while either operation runs, and
				// after a failure, so both flags read false then.
				return isInitialised.HasValue && isInitialised.Value;
			}
		}

		/// <summary>
		/// Indicates if the module has completed the uninitialisation logic operation successfully
		/// </summary>
		public bool IsUninitialised
		{
			get
			{
				return isInitialised.HasValue && !isInitialised.Value;
			}
		}

		/// <summary>
		/// The progress of the initialisation logic as a normalised value between 0.0f and 1.0f
		/// </summary>
		public float InitialisationProgress
		{
			get
			{
				return initProgress;
			}
		}

		/// <summary>
		/// The progress of the uninitialisation logic as a normalised value between 0.0f and 1.0f
		/// </summary>
		public float UninitialisationProgress
		{
			get
			{
				return uninitProgress;
			}
		}

		/// <summary>
		/// Indicates if the module is currently performing the load content logic operation
		/// </summary>
		public bool IsLoadingContent
		{
			get
			{
				return this.loadOp != null;
			}
		}

		/// <summary>
		/// Indicates if the module is currently performing the unload content logic operation
		/// </summary>
		public bool IsUnloadingContent
		{
			get
			{
				return this.unloadOp != null;
			}
		}

		/// <summary>
		/// Indicates if the module has completed the load content logic operation successfully
		/// </summary>
		public bool ContentLoaded
		{
			get
			{
				return contentLoaded.HasValue && contentLoaded.Value;
			}
		}

		/// <summary>
		/// Indicates if the module has completed the unload content logic operation successfully
		/// </summary>
		public bool ContentUnloaded
		{
			get
			{
				return contentLoaded.HasValue && !contentLoaded.Value;
			}
		}

		/// <summary>
		/// The progress of the content load logic as a normalised value between 0.0f and 1.0f
		/// </summary>
		public float ContentLoadProgress
		{
			get
			{
				return loadProgress;
			}
		}

		/// <summary>
		/// The progress of the content unload logic as a normalised value between 0.0f and 1.0f
		/// </summary>
		public float ContentUnloadProgress
		{
			get
			{
				return unloadProgress;
			}
		}

		/// <summary>
		/// Sets the module into the <code>active state</code>, which triggers the initialisaion operation.
		/// </summary>
		public void ActivateModule()
		{
			SetState(true);
		}

		/// <summary>
		/// Sets the module into the <code>inactive state</code>, which triggers the uninitialisaion operation.
		/// </summary>
		public void DeactivateModule()
		{
			SetState(false);
		}

		/// <summary>
		/// Triggers the content load operation
		/// </summary>
		public void LoadContent()
		{
			StartLoadingContent();
		}

		/// <summary>
		/// Triggers the content load operation, storing argument <paramref name="contentToLoad"/>
		/// </summary>
		/// <remarks>
		/// <paramref name="contentToLoad"/> is an <see cref="System.Object"/>, and the implmentation is required to cast into a 
		/// suitable type
		/// </remarks>
		public void LoadContent(object contentToLoad)
		{
			// The object stays stored, so a later LoadContent() without an argument passes the
			// same one again.
			this.contentToLoad = contentToLoad;
			StartLoadingContent();
		}

		/// <summary>
		/// Triggers the content unload operation
		/// </summary>
		public void UnloadContent()
		{
			StartUnloadingContent();
		}

		/// <summary>
		/// Setting the state it is already in does nothing, so a failed init can only be retried by
		/// deactivating first.
		/// </summary>
		private void SetState (bool toState)
		{
			if (isActive != toState) {
				if (toState) {
					// A running uninit is dropped mid-way, with no cleanup and no event.
					uninitOp = null;
					initOp = InitEnumerator ();
					// The first step runs inside this call, so ModuleWillInitEvent is raised
					// before ActivateModule returns.
					initOp.MoveNext();
				} else {
					// A running init is dropped mid-way, with no cleanup and no event.
					initOp = null;
					uninitOp = UninitEnumerator();
					// The first step runs inside this call, raising ModuleWillUninitEvent. When no
					// load is running, it also queues the content unload.
					uninitOp.MoveNext();
				}

				// The flag flips at once, so ModuleIsActive is true while init runs and stays true
				// if init fails.
				isActive = toState;
			}
		}

		/// <summary>
		/// A load already running is replaced: its enumerator is dropped and its done or failed
		/// event never fires.
		/// </summary>
		private void StartLoadingContent()
		{
			loadOp = LoadEnumerator ();
			// The first step raises ModuleWillLoadContentEvent before LoadContent returns.
			loadOp.MoveNext ();
		}

		private void StartUnloadingContent()
		{
			// A running unload is replaced the same way a running load is.
			unloadOp = UnloadEnumerator ();
			unloadOp.MoveNext ();
		}

		/// <summary>
		/// Unload is stepped after uninit, so an unload queued while uninit is stepped gets its
		/// first step in the same frame.
		/// </summary>
		protected void PumpLoadOperations()
		{
			if (initOp != null) {
				if (!initOp.MoveNext ()) {
					initOp = null;
				}
			}

			if (uninitOp != null) {
				if (!uninitOp.MoveNext ()) {
					uninitOp = null;
				}
			}

			if (loadOp != null) {
				if (!loadOp.MoveNext ()) {
					loadOp = null;
				}
			}

			if (unloadOp != null) {
				if (!unloadOp.MoveNext ()) {
					unloadOp = null;
				}
			}
		}

		IEnumerator RunLoadOpPerformer(LoaderModuleOpPerformer op, LoaderModuleProgressCB progressCB)
		{
			if (op != null) {
				while (op.MoveNext ()) {
					// Progress is reported after each step that yields. The final value is set by
					// the caller on success.
					progressCB.Invoke(op.Progress);
					yield return false;
				}
			}
		}

		IEnumerator InitEnumerator()
		{
			// Cleared first, so IsInitialised and IsUninitialised both read false until the
			// outcome is known.
			isInitialised = null;
			initProgress = 0.0f;

			var moduleOp = new LoaderModuleOpPerformer("init operation", InitOperation, CleanupFailedInitOperation);
			var op = RunLoadOpPerformer (moduleOp, (p) => { initProgress = p; });

			RaiseModuleWillInitEvent (this);

			if (op != null) {
				while (op.MoveNext ()) {
					yield return false;
				}
				op = null;
			}

			// On failure the module is neither initialised nor uninitialised, and the failure is
			// reported only through the event.
			if (moduleOp.Exception == null) {
				this.isInitialised = true;
				this.initProgress = 1.0f;
				RaiseModuleInitedEvent (this);
			} else {
				isInitialised = null;
				initProgress = 0.0f;
				RaiseModuleInitFailedEvent (this, moduleOp.Exception);
			}
		}

		IEnumerator UninitEnumerator()
		{
			// The module stops counting as initialised as soon as uninit starts, before content is
			// unloaded.
			isInitialised = null;
			uninitProgress = 0.0f;

			RaiseModuleWillUninitEvent (this);

			//Unload any loaded content, once a load under way has finished; an unload under way is waited for
			if (ShouldUnloadContentOnDeactivation) {
				// A load under way is waited for, whether it succeeds or fails, and only then is
				// content unloaded.
				while (loadOp != null) {
					yield return false;
				}
				// UnloadOperation runs on every deactivation, even if no content was ever loaded.
				if (unloadOp == null) {
					// This enumerator is not stepped here; PumpLoadOperations steps it from its
					// next pump.
					unloadOp = UnloadEnumerator ();
				}
				// Uninit goes on when the unload fails, since unloadOp is cleared either way.
				while (unloadOp != null) {
					yield return false;
				}
			}

			var moduleOp = new LoaderModuleOpPerformer("uninit operation", UninitOperation, CleanupFailedUninitOperation);
			var op = RunLoadOpPerformer (moduleOp, (p) => { uninitProgress = p; });

			if (op != null) {
				while (op.MoveNext ()) {
					yield return false;
				}
				op = null;
			}

			if (moduleOp.Exception == null) {
				// Only a successful uninit makes IsUninitialised true.
				this.isInitialised = false;
				this.uninitProgress = 1.0f;
				RaiseModuleUninitedEvent (this);
			} else {
				isInitialised = null;
				uninitProgress = 0.0f;
				RaiseModuleUninitFailedEvent (this, moduleOp.Exception);
			}
		}

		IEnumerator LoadEnumerator()
		{
			// Cleared first, so ContentLoaded and ContentUnloaded both read false while loading
			// and after a failure.
			contentLoaded = null;
			loadProgress = 0.0f;

			var moduleOp = new LoaderModuleOpPerformer("load operation", LoadOperation, CleanupFailedLoadOperation);
			var op = RunLoadOpPerformer (moduleOp, (p) => { loadProgress = p; });

			RaiseModuleWillLoadContentEvent (this);

			if (op != null) {
				while (op.MoveNext ()) {
					yield return false;
				}
				op = null;
			}

			if (moduleOp.Exception == null) {
				this.contentLoaded = true;
				this.loadProgress = 1.0f;
				RaiseModuleContentLoadedEvent (this);
			} else {
				this.contentLoaded = null;
				this.loadProgress = 0.0f;
				RaiseModuleContentLoadFailedEvent (this, moduleOp.Exception);
			}
		}

		IEnumerator UnloadEnumerator()
		{
			// Cleared first, so both content flags read false while unloading and after a failure.
			contentLoaded = null;
			unloadProgress = 0.0f;

			var moduleOp = new LoaderModuleOpPerformer("unload operation", UnloadOperation, CleanupFailedUnloadOperation);
			var op = RunLoadOpPerformer (moduleOp, (p) => { unloadProgress = p; });

			RaiseModuleWillUnloadContentEvent (this);

			if (op != null) {
				while (op.MoveNext ()) {
					yield return false;
				}
				op = null;
			}

			if (moduleOp.Exception == null) {
				this.contentLoaded = false;
				this.unloadProgress = 1.0f;
				RaiseModuleContentUnloadedEvent (this);
			} else {
				this.contentLoaded = null;
				this.unloadProgress = 0.0f;
				RaiseModuleContentUnloadFailedEvent (this, moduleOp.Exception);
			}
		}

		void RaiseModuleInitedEvent (ILoaderModule module)
		{
			if (ModuleInitedEvent != null) {
				ModuleInitedEvent (module);
			}
		}

		void RaiseModuleUninitedEvent (ILoaderModule module)
		{
			if (ModuleUninitedEvent != null) {
				ModuleUninitedEvent (module);
			}
		}

		void RaiseModuleWillInitEvent (ILoaderModule module)
		{
			if (ModuleWillInitEvent != null) {
				ModuleWillInitEvent (module);
			}
		}

		void RaiseModuleWillUninitEvent (ILoaderModule module)
		{
			if (ModuleWillUninitEvent != null) {
				ModuleWillUninitEvent (module);
			}
		}

		void RaiseModuleInitFailedEvent (ILoaderModule module, Exception ex)
		{
			if (ModuleInitFailedEvent != null) {
				ModuleInitFailedEvent (module, ex);
			}
		}

		void RaiseModuleUninitFailedEvent (ILoaderModule module, Exception ex)
		{
			if (ModuleUninitFailedEvent != null) {
				ModuleUninitFailedEvent (module, ex);
			}
		}

		void RaiseModuleContentLoadedEvent (ILoaderModule module)
		{
			if (ModuleContentLoadedEvent != null) {
				ModuleContentLoadedEvent (module);
			}
		}

		void RaiseModuleContentUnloadedEvent (ILoaderModule module)
		{
			if (ModuleContentUnloadedEvent != null) {
				ModuleContentUnloadedEvent (module);
			}
		}

		void RaiseModuleWillLoadContentEvent (ILoaderModule module)
		{
			if (ModuleWillLoadContentEvent != null) {
				ModuleWillLoadContentEvent (module);
			}
		}

		void RaiseModuleWillUnloadContentEvent (ILoaderModule module)
		{
			if (ModuleWillUnloadContentEvent != null) {
				ModuleWillUnloadContentEvent (module);
			}
		}

		void RaiseModuleContentLoadFailedEvent (ILoaderModule module, Exception ex)
		{
			if (ModuleContentLoadFailedEvent != null) {
				ModuleContentLoadFailedEvent (module, ex);
			}
		}

		void RaiseModuleContentUnloadFailedEvent (ILoaderModule module, Exception ex)
		{
			if (ModuleContentUnloadFailedEvent != null) {
				ModuleContentUnloadFailedEvent (module, ex);
			}
		}

		/// <summary>
		/// Protected, so subclasses can also read or reset the stored object directly.
		/// </summary>
		protected object contentToLoad;
		private bool isActive;

		IEnumerator initOp;
		IEnumerator uninitOp;
		IEnumerator loadOp;
		IEnumerator unloadOp;

		float initProgress;
		float uninitProgress;
		float loadProgress;
		float unloadProgress;

		/// <summary>
		/// A null value means neither outcome holds.
		/// </summary>
		bool? isInitialised;
		bool? contentLoaded;
	}

	/// <summary>
	/// Delegate for pushing the current logic progress (normalised between 0.0f and 1.0f)
	/// </summary>
	public delegate void LoaderModuleProgressCB(float progress);

	/// <summary>
	/// Delegate that returns an operation for clean up logic after a failed operation.
	/// </summary>
	public delegate IEnumerator LoaderModuleCleanupDelegate();

	/// <summary>
	/// Delegate that returns an operation for initialisation logic.
	/// </summary>
	public delegate IEnumerator LoaderModuleInitOpDelegate(LoaderModuleProgressCB progressCB);

	/// <summary>
	/// Delegate that returns an operation for uninitialisation logic.
	/// </summary>
	public delegate IEnumerator LoaderModuleUninitOpDelegate(LoaderModuleProgressCB progressCB);

	/// <summary>
	/// Delegate that returns an operation for content loading logic.
	/// </summary>
	public delegate IEnumerator LoaderModuleLoadOpDelegate(LoaderModuleProgressCB progressCB);

	/// <summary>
	/// Delegate that returns an operation for content unloading logic.
	/// </summary>
	public delegate IEnumerator LoaderModuleUnloadOpDelegate(LoaderModuleProgressCB progressCB);

	/// <summary>
	/// Helper class for checking operation for progress and exceptions during <see cref="eldalio.Modules.LoaderModuleBehaviour"/>
	/// logic.
	/// </summary>
	public class LoaderModuleOpPerformer : SimpleOperation<LoaderModuleOpPerformer>
	{
		/// <summary>
		/// The init, uninit and unload hooks share this signature, so all four module operations
		/// pass through this one parameter type.
		/// </summary>
		public LoaderModuleOpPerformer (string name, LoaderModuleLoadOpDelegate logicRunner, 
			LoaderModuleCleanupDelegate cleanupRunner)
			: base()
		{
			this.curOp = RunLogic (name, logicRunner, cleanupRunner);
		}

		IEnumerator RunLogic(string name, LoaderModuleLoadOpDelegate logicRunner, LoaderModuleCleanupDelegate cleanupRunner)
		{
			Exception caughtEx = null;
			SimpleOperation op = null;

			if (logicRunner != null) {
				try {
					// Progress from the logic is kept on this performer, where RunLoadOpPerformer
					// reads it after each step.
					var rawOp = logicRunner((p) => { curProgress = p; });
					if (rawOp != null) {
						op = new SimpleOperation (rawOp);
					}
				} catch (Exception ex) {
					// This catches a throw from the method that creates the enumerator. A failure
					// during its steps is read from op.Exception once it stops.
					caughtEx = ex;
					op = null;
				}

				if (op != null) {
					while (op.MoveNext ()) {
						yield return false;
					}
					caughtEx = op.Exception;
					op = null;
				}
			}

			// Cleanup runs only after a failure of the logic. Its own failure is only logged and
			// never replaces the original exception.
			if (caughtEx != null && cleanupRunner != null) {
				string cleanupErr = null;
				try {
					var rawOp = cleanupRunner ();
					if (rawOp != null) {
						op = new SimpleOperation (rawOp);
					}
				} catch (Exception ex) {
					cleanupErr = ex.Message;
					op = null;
				}

				if (op != null) {
					while (op.MoveNext ()) {
						yield return false;
					}
					// The cleanup's failure is read as message text through Error.
					cleanupErr = op.Error;
					op = null;
				}

				if (!string.IsNullOrEmpty (cleanupErr)) {
					Debug.LogWarning ("Something has gone wrong performing clean up for " + name + ":\n" + cleanupErr);
				}
			}

			if (caughtEx != null) {
				// The exception is rethrown from the performer's own run, so the module
				// enumerators find it on moduleOp.Exception.
				throw caughtEx;
			}
		}
	}
}
