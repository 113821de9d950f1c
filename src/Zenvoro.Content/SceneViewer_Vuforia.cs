/*
 * Runs Vuforia-based scene viewing and is registered for ViewType.Vuforia through the factory
 * attribute. InitOperation attaches the bridge and helper listeners, starts initialisation and
 * yields until it finishes; a reported init error is turned into a ViewerException. It then sets
 * up a background camera that shows the video feed through SimpleARCamIniter. LoadOperation loads
 * each configured dataset, registers targets matched to marker configs and activates the datasets;
 * UnloadOperation and UninitOperation undo this. Bridge events recompute the tracking state, and
 * Update handles Android refocus and reports the current trigger name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using eldalio.Misc;
using eldalio.Modules;
using Zenvoro.AR;
using Zenvoro.AR.Controllers;
using Zenvoro.AR.QCAR;
using Zenvoro.Rendering;
using UnityEngine;
using Vuforia;
using belmevel.Internal;

namespace Zenvoro.Content
{
	[ARP.SceneViewerFactory(ViewType.Vuforia)]
	public class SceneViewer_Vuforia : SceneViewer, ISceneViewer_Vuforia
	{
		/// <summary>
		/// Datasets that LoadOperation activated. Null until the first one activates, and null
		/// again after unload or uninit. UnloadOperation destroys only these.
		/// </summary>
		private List<DataSet> activeDataSets;
		/// <summary>
		/// Cached result of CalculateCurrentlyTracking. Only SetIsTrackingScene changes it, so the
		/// state-changed event fires only on real transitions.
		/// </summary>
		private bool isTracking = false;
		public IViewConfig_Vuforia Config
		{
			get
			{
				return base.Config as IViewConfig_Vuforia;
			}
		}
		public override bool IsTrackingScene
		{
			get
			{
				return isTracking;
			}
		}

		/// <summary>
		/// Real time of the last successful autofocus trigger, which Update uses to space out
		/// retries.
		/// </summary>
		private float refocusTime;
		public override bool CanHandleConfig(IViewConfig config)
		{
			return config is IViewConfig_Vuforia;
		}

		protected override void Update()
		{
			base.Update();
			// On Android, while nothing is tracked, autofocus is triggered again after more than 4
			// seconds, e.g. last trigger at 10 s, next once real time passes 14 s. refocusTime
			// moves only when the call succeeds, so a failed call is retried on the next frame.
			if (Application.platform == RuntimePlatform.Android && !isTracking && Time.realtimeSinceStartup - refocusTime > 4f)
			{
				if (AttemptToSetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO))
					refocusTime = Time.realtimeSinceStartup;
			}

			// Every frame sends the display name of the tracked target, or null when nothing is
			// tracked, as an UpdateCurrentTrigger content message.
			ITarget target = ARPQCARBridge.SharedInstance.CurrentTrackingTarget;
			string markerName = (target == null ? null : target.DisplayName);
#pragma warning disable 0618
			belmevel.Internal.MessageManager.SharedInstance.SendContentMessage(this, config.Name, "Viewer", "UpdateCurrentTrigger", new object[] { markerName });
#pragma warning restore 0618
		}

		/// <summary>
		/// Set from the helper's InitializationError event. Null means no failure has been
		/// reported. InitOperation clears it before each attempt.
		/// </summary>
		private VuforiaUnity.InitError? initError;
		protected override IEnumerator InitOperation(LoaderModuleProgressCB progressCB)
		{
			initError = null;
			// Listeners are attached before initialisation starts so that an error reported during
			// startup is recorded in initError.
			RegisterListeners();

			Zenvoro.AR.QCAR.QCARHelper.AttemptToInitialise();
			// Yields once per frame until the helper reports Initialized. A recorded error ends
			// the wait by throwing, with Vuforia errors grouped into viewer codes;
			// device-unsupported errors share the camera-access code.
			while (!Zenvoro.AR.QCAR.QCARHelper.Initialized)
			{
				if (initError != null)
				{
					string message;
					ViewerErrorCode errorCode;
					switch (initError.Value)
					{
						case VuforiaUnity.InitError.INIT_LICENSE_ERROR_NO_NETWORK_TRANSIENT:
						case VuforiaUnity.InitError.INIT_LICENSE_ERROR_NO_NETWORK_PERMANENT:
							message = "Network access required: " + initError.Value;
							errorCode = ViewerErrorCode.Init_NetworkNotFound;
							break;
						case VuforiaUnity.InitError.INIT_LICENSE_ERROR_CANCELED_KEY:
						case VuforiaUnity.InitError.INIT_LICENSE_ERROR_INVALID_KEY:
							message = "Invalid API key: " + initError.Value;
							errorCode = ViewerErrorCode.Init_LicenceKeyInvalid;
							break;
						case VuforiaUnity.InitError.INIT_LICENSE_ERROR_MISSING_KEY:
							message = "Missing API key: " + initError.Value;
							errorCode =  ViewerErrorCode.Init_LicenceKeyMissing;
							break;
						case VuforiaUnity.InitError.INIT_EXTERNAL_DEVICE_NOT_DETECTED:
						case VuforiaUnity.InitError.INIT_DEVICE_NOT_SUPPORTED:
							message = "Unable to function on this device: " + initError.Value;
							errorCode = ViewerErrorCode.Init_CameraAccessDenied;
							break;
						case VuforiaUnity.InitError.INIT_NO_CAMERA_ACCESS:
							message = "Camera access appears to be denied.";
							errorCode = ViewerErrorCode.Init_CameraAccessDenied;
							break;
						default:
							message = "Unknown error occured: " + initError.Value;
							errorCode = ViewerErrorCode.Init_UnknownError;
							break;
					}
					throw new ViewerException(message, errorCode);
				}
				yield return false;
			}

			if (Zenvoro.AR.QCAR.QCARHelper.ARCam != null)
			{
				Camera arCam = QCARHelper.ARCam;
				// Adds a black-cleared camera on the ReservedLayer_BG layer, parented to the AR
				// camera with a depth one lower so it renders first. The AR camera then drops that
				// layer, so the video plane is drawn only by this background camera.
				Camera internalCam = (new GameObject("BGCam")).AddComponent<Camera>();
				internalCam.gameObject.layer = LayerMask.NameToLayer("ReservedLayer_BG");
				internalCam.cullingMask = 1 << internalCam.gameObject.layer;
				internalCam.clearFlags = CameraClearFlags.SolidColor;
				internalCam.backgroundColor = new Color(0, 0, 0, 1);
				internalCam.transform.parent = arCam.transform;
				internalCam.depth = arCam.depth - 1f;
				arCam.cullingMask &= ~internalCam.cullingMask;
				// The cam initer draws the camera feed on a plane in front of this camera, using a
				// new Unlit/Texture material.
				SimpleARCamIniter caminit = internalCam.gameObject.AddComponent<SimpleARCamIniter>();
				caminit.RenderCam = internalCam;
				caminit.PlaneMaterial = new Material(Shader.Find("Unlit/Texture"));

				// If a camera access prompt exists in the scene, it gets an event broadcaster on
				// the background camera.
				BelmevelCameraAccessDisplay belmevelPermissionPrompt = GameObject.FindObjectOfType<BelmevelCameraAccessDisplay>();
				if(belmevelPermissionPrompt!=null)
					belmevelPermissionPrompt.SetBroadcaster(internalCam.gameObject.AddComponent<CameraEventBroadcaster>());
			}
			Zenvoro.AR.QCAR.QCARHelper.SetState(true);
		}

		/// <summary>
		/// Reverses InitOperation: detaches the listeners, turns the helper state off, destroys the
		/// helper and clears the activeDataSets reference. It returns null, so there is nothing to
		/// step through.
		/// </summary>
		protected override IEnumerator UninitOperation(LoaderModuleProgressCB progressCB)
		{
			UnregisterListeners();

			Zenvoro.AR.QCAR.QCARHelper.SetState(false);
			#pragma warning disable 618
			Zenvoro.AR.QCAR.QCARHelper.AttemptToDestroy();
			#pragma warning restore 618
			activeDataSets = null;
			return null;
		}

		/// <summary>
		/// Loads the datasets in config order and yields each frame while a load operation runs. On
		/// a load error, the datasets already loaded by this call are destroyed and a
		/// ViewerException wraps the load exception. A null config entry throws
		/// Load_NoContentFound.
		/// </summary>
		protected override IEnumerator LoadOperation(LoaderModuleProgressCB progressCB)
		{
			if (config == null)
				throw new ViewerException("No config found to load", ViewerErrorCode.Load_NoConfigProvided);
			IViewConfig_Vuforia customConfig = config as IViewConfig_Vuforia;
			if (customConfig == null)
				throw new ViewerException("Config does not appear to be of the correct type: " + config.Type, ViewerErrorCode.Load_InvalidConfig);
			IContentConfig_QCARDataset[] datasetConfigs = customConfig.DataSetConfigs;
			List<DataSet> loadedDatasets = new List<DataSet>();
			for (int i = 0; i < datasetConfigs.Length; i++)
			{
				if (datasetConfigs[i] == null)
					throw new ViewerException("Failed to find a dataset in vuforia config.", ViewerErrorCode.Load_NoContentFound);
				QCARDataSetLoadOp loadOp = new QCARDataSetLoadOp(datasetConfigs[i].XMLFilepath);
				while (!loadOp.IsDone)
				{
					loadOp.MoveNext();
					yield return false;
				}
				if (!String.IsNullOrEmpty(loadOp.Error))
				{
					foreach (DataSet loadedDataSet in loadedDatasets)
						DataSetHelper.SharedInstance.DestroyDataSet(loadedDataSet, true);
					throw new ViewerException("Failed to load dataset: " + datasetConfigs[i].DataSetName, ViewerErrorCode.Load_ContentInvalid, loadOp.Exception);
				}
				DataSet curDataSet = loadOp.LoadedDataSet;
				loadedDatasets.Add(curDataSet);
			}
			// This pass uses index i for both lists. The indexes line up because each config
			// either adds exactly one dataset or throws.
			for (int i = 0; i < loadedDatasets.Count; i++)
			{
				DataSet curDataSet = loadedDatasets[i];
				// For each dataset this attaches trackable handlers, registers a Target for each
				// trackable that matches a marker config, and renames the trackable objects to
				// marker_ plus the trackable name. It then activates the dataset. Only datasets
				// that activate are kept for unload.
				DataSetHelper.SharedInstance.AddEventHandlers<ARModuleTrackableEventHandler>(curDataSet, true);
				TrackableBehaviour[] tbs = DataSetHelper.SharedInstance.GetTrackableBehavioursInDataSet(curDataSet);
				foreach (Target t in GenerateMatchingTargetsWithTrackables(tbs, datasetConfigs[i].MarkerConfigs))
					ARPQCARBridge.SharedController.AddTarget(t);
				for (int j = 0; j < tbs.Length; j++)
					tbs[j].name = "marker_" + tbs[j].TrackableName;
				if (DataSetHelper.SharedInstance.ActivateDataSet(curDataSet, false))
				{
					if (activeDataSets == null)
						activeDataSets = new List<DataSet>();
					activeDataSets.Add(curDataSet);
				}
			}
		}

		/// <summary>
		/// Destroys each active dataset. Because the index is decremented after RemoveAt, the loop
		/// keeps reading index 0 until the list is empty. Then all targets are cleared from the
		/// bridge controller.
		/// </summary>
		protected override IEnumerator UnloadOperation(LoaderModuleProgressCB progressCB)
		{
			if (activeDataSets != null)
			{
				for (int a = 0; a < activeDataSets.Count; a++)
				{
					DataSetHelper.SharedInstance.DestroyDataSet(activeDataSets[a], true);
					activeDataSets.RemoveAt(a--);
				}
				activeDataSets = null;
			}
			ARPQCARBridge.SharedController.ClearTargets();
			return null;
		}

		public override Camera GetPrimaryCam()
		{
			return Zenvoro.AR.QCAR.QCARHelper.ARCam;
		}

		/// <summary>
		/// Removing the handlers first means each one is attached at most once, even if
		/// initialisation runs again.
		/// </summary>
		void RegisterListeners()
		{
			UnregisterListeners();
			ARPQCARBridge.SharedInstance.TrackingFoundEvent += OnTrackingFoundEvent;
			ARPQCARBridge.SharedInstance.TrackingLostEvent += OnTrackingLostEvent;
			ARPQCARBridge.SharedInstance.CurrentModuleTargetChangedEvent += OnCurrentModuleConfigChangedEvent;
			ARPQCARBridge.SharedInstance.TrackingModeChangedEvent += OnTrackingModeChangedEvent;
			QCARHelper.InitializationError += OnQCARInitializationError;
		}

		void UnregisterListeners()
		{
			ARPQCARBridge.SharedInstance.TrackingFoundEvent -= OnTrackingFoundEvent;
			ARPQCARBridge.SharedInstance.TrackingLostEvent -= OnTrackingLostEvent;
			ARPQCARBridge.SharedInstance.CurrentModuleTargetChangedEvent -= OnCurrentModuleConfigChangedEvent;
			ARPQCARBridge.SharedInstance.TrackingModeChangedEvent -= OnTrackingModeChangedEvent;
			QCARHelper.InitializationError -= OnQCARInitializationError;
		}

		/// <summary>
		/// The found, lost, target-changed and mode-changed events all just recompute the tracking
		/// state.
		/// </summary>
		void OnTrackingFoundEvent(ITarget target, IARTrackable trackable)
		{
			SetIsTrackingScene();
		}

		void OnTrackingLostEvent(ITarget target, IARTrackable trackable)
		{
			SetIsTrackingScene();
		}

		void OnCurrentModuleConfigChangedEvent(ITarget newTarget, ITarget prevTarget)
		{
			SetIsTrackingScene();
		}

		void OnTrackingModeChangedEvent(ITarget target)
		{
			SetIsTrackingScene();
		}

		void SetIsTrackingScene()
		{
			SetIsTrackingScene(CalculateCurrentlyTracking());
		}

		void SetIsTrackingScene(bool toVal)
		{
			if (isTracking != toVal)
			{
				isTracking = toVal;
				RaiseTrackingSceneStateChangedEvent(this, isTracking);
			}
		}

		/// <summary>
		/// The scene counts as tracked when this module has a current target and one of two things
		/// holds: the tracked target has the same content name, or nothing is tracked and the
		/// current rules do not ask to deactivate on tracking loss. E.g. a module target whose
		/// rules have DeactivateOnTrackingLost false, with no tracked target, gives true.
		/// </summary>
		bool CalculateCurrentlyTracking()
		{
			ITarget target = ARPQCARBridge.SharedInstance.CurrentModuleTarget;
			ITarget trackingTarget = ARPQCARBridge.SharedInstance.CurrentTrackingTarget;
			// check if we have a target for our module (i.e. our module is running)
			if (target == null)
				return false;
			// check if we have a tracked target (i.e. we are tracking our full module)
			if (trackingTarget != null)
			{
				// compare targets
				if (trackingTarget.RelevantContentName != target.RelevantContentName)
					return false;
			}
				// check module can continue without a tracked target
			else
			{
				ITrackingRules rules = target.CurrentRules;
				if (rules != null && rules.DeactivateOnTrackingLost)
					return false;
			}
			return true;
		}

		bool AttemptToSetFocusMode(CameraDevice.FocusMode desiredFocusModeSetting)
		{
			// A missing CameraDevice instance counts as a failure.
			if (CameraDevice.Instance != null && CameraDevice.Instance.SetFocusMode(desiredFocusModeSetting))
				return true;
			return false;
		}

		/// <summary>
		/// Records any non-success error for InitOperation's wait loop to throw. A later error
		/// overwrites an earlier one.
		/// </summary>
		void OnQCARInitializationError(VuforiaUnity.InitError initError)
		{
			if (initError != VuforiaUnity.InitError.INIT_SUCCESS)
			{
				Debug.LogWarning("SceneViewer_Vuforia.OnQCARInitializationError: " + initError);
				this.initError = initError;
			}
		}

		/// <summary>
		/// For each trackable, the first non-null marker config with the same name produces one
		/// Target, using the trackable's ID. A trackable whose ID already has a Target gets no
		/// second one. The display name falls back to the marker name when empty. Default and
		/// current rules share one TrackingRules instance. Null arrays give an empty result.
		/// </summary>
		static Target[] GenerateMatchingTargetsWithTrackables(TrackableBehaviour[] trackables, IMarkerConfig[] configsToCompare)
		{
			List<Target> targets = new List<Target>();
			if (trackables != null && configsToCompare != null)
			{
				for (int i = 0; i < trackables.Length; i++)
				{
					TrackableBehaviour t = trackables[i];
					for (int j = 0; j < configsToCompare.Length; j++)
					{
						IMarkerConfig curConfig = configsToCompare[j];
						if (curConfig == null)
							continue;
						if (curConfig.MarkerName != t.TrackableName)
							continue;
						string id = t.Trackable.ID.ToString();
						if (targets.FindIndex(delegate(Target target)
						{
							return target.ID == id;
						}) != -1)
							continue; // already in there duplicate
						Target tracker = new Target();
						tracker.ID = id;
						tracker.Name = curConfig.MarkerName;
						tracker.DisplayName = (String.IsNullOrEmpty(curConfig.DisplayName) ? curConfig.MarkerName : curConfig.DisplayName);
						tracker.RelevantContentName = curConfig.RelevantARPName;
						TrackingRules rules = new TrackingRules();
						rules.CanBeReplacedByOtherModule = curConfig.CanBeReplacedByOtherModule;
						rules.DeactivateOnTrackingLost = curConfig.DeactivateOnTrackingLost;
						tracker.DefaultRules = rules;
						tracker.CurrentRules = rules;
						targets.Add(tracker);
						break;
					}
				}
			}
			return targets.ToArray();
		}
	}

	/// <summary>
	/// Classifies error codes by numeric range. For example, 150 is an init error, 250 is a load
	/// error, and 300 is neither.
	/// </summary>
	public static class ViewerErrorCodeExtensions
	{
		public static bool IsInitError(this ViewerErrorCode code)
		{
			int val = (int)code;
			return (val >= 100 && val < 200);
		}
		public static bool IsLoadError(this ViewerErrorCode code)
		{
			int val = (int)code;
			return (val >= 200 && val < 300);
		}
	}
}
