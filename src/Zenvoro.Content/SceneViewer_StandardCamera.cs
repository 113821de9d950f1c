/*
 * Drives a camera bridge built from a standard-camera config and connects it to the message
 * system. Initialization subscribes to interaction requests. Loading builds the bridge and hooks
 * its VR events, and unloading unhooks them and destroys it. Each frame turns the first active
 * touch into a pan delta and broadcasts the bearing. Messages addressed to this viewer can move
 * the camera, toggle the webcam, switch control mode or toggle VR, and VR controller events are
 * re-raised under the "VRController" category.
 */
using System;
using System.Collections;
using eldalio;
using eldalio.Modules;
using Zenvoro.Content;
using Zenvoro.Content.ARP;
using Zenvoro.Misc;
using Zenvoro.VR;
using belmevel.Internal;
using UnityEngine;
using System.Collections.Generic;

namespace Zenvoro.Content
{
	/// <summary>
	/// A standard camera viewer - shifts the whole camera around.
	/// </summary>
	[SceneViewerFactory(ViewType.StandardCamera)]
	public class SceneViewer_StandardCamera : SceneViewer, ISceneViewer_StandardCamera
	{
		/// <summary>
		/// Camera bridge component.
		/// </summary>
		ICameraBridge cam;
		/// <summary>
		/// Added to every position written through the position controller; when null, positions
		/// are used as given.
		/// </summary>
		Vector3? camOffset;

		public SceneViewer_StandardCamera()
		{
		}

		#region Overrides
		
		public override bool CanHandleConfig (IViewConfig config)
		{
			// Any config that implements the standard-camera interface is accepted, whatever its
			// Type value.
			return config is IViewConfig_StandardCamera;
		}

		protected override IEnumerator InitOperation (LoaderModuleProgressCB progressCB)
		{
			// The handler stays subscribed from initialization until uninitialization, across any
			// number of load and unload cycles.
			MessageManager.SharedInstance.InteractionRequestReceivedEvent += OnMessageRequestReceivedEvent;	
			return null;
		}

		protected override IEnumerator UninitOperation (LoaderModuleProgressCB progressCB)
		{
			MessageManager.SharedInstance.InteractionRequestReceivedEvent -= OnMessageRequestReceivedEvent;	

			if(cam != null) {
				cam.Destroy();
			}
			
			return null;
		}
		
		protected override IEnumerator LoadOperation (LoaderModuleProgressCB progressCB)
		{
			// Loading throws a ViewerException when no config was set or it is not a
			// standard-camera config; the error code tells the two cases apart.
			if(config == null) {
				throw new ViewerException("No config found to load", ViewerErrorCode.Load_NoConfigProvided);
			}
			
			IViewConfig_StandardCamera viewConfig = config as IViewConfig_StandardCamera;
			if(viewConfig == null) {
				throw new ViewerException("Config does not appear to be of the correct type: " + config.Type, ViewerErrorCode.Load_InvalidConfig);
			}
			
			// Without ShouldGenerateCamera no bridge is made, cam keeps its previous value (null
			// after an unload), and the per-frame work, listeners and camera messages do nothing.
			if(viewConfig.ShouldGenerateCamera) {
				cam = CameraBridgeFactory
								.CameraForComponentConfigs(
							      name: "SceneViewer_StandardCamera-Cam",
							    parentTransform: transform,
				 	configs: viewConfig.ComponentConfigs);
			}
			
			// Listeners are registered only after the bridge exists, because they are found
			// through its VR controller.
			RegisterListeners();
			return null;
		}
		
		protected override IEnumerator UnloadOperation (LoaderModuleProgressCB progressCB)
		{
			// Unregistering comes before destroying the bridge, because the VR controller is
			// reached through it.
			UnregisterListeners();

			if(cam != null) {
				cam.Destroy();
				cam = null;
			}
			return null;
		}
		
		protected override void Update ()
		{
			base.Update ();
			
			if(cam != null) {
				// Get the relevant control controller to handle pan-camera change things
				ICameraControlsController controller = cam.GetController<ICameraControlsController>();
				if(controller != null) {
					
					// Only the first touch is used; when it is absent or inactive the pan is ended
					// by calling FinishPan without the instant flag.
					eldalio.ProcessedInput.ITouch[] touches = eldalio.ProcessedInput.InputController.SharedStatus.ActiveTouches;
					if(touches.Length > 0 && touches[0].IsActive) {
						Vector2 delta = touches[0].CurrentDelta;
						// The pixel delta becomes degrees: a full screen width is 360 and a full
						// height 180, and both are then negated. For example, 54 pixels to the
						// right on a 1080-wide screen gives 18, sent as -18.
						delta.x = (delta.x / Screen.width) * 360f;
						delta.y = (delta.y / Screen.height) * 180f;
						delta.x = -delta.x;
						delta.y = -delta.y;
						
						controller.UpdatePanDelta(delta);
					} else {
						controller.FinishPan();
					}
				}
				
				// The bearing is sent every frame while a rotation controller exists, as a
				// "SetBearing" message in the "Viewer" category under this config's name.
				ICamRotationController rot = cam.GetController<ICamRotationController>();
				if(rot != null) {
					MessageManager.SharedInstance.SendContentMessage(this, 
					                                      config.Name, 
					                                      "Viewer", 
					                                      "SetBearing", 
					                                      rot.Bearing);
				}
			}
		}

		public override Camera GetPrimaryCam ()
		{
			return cam == null ? null : cam.Cam;
		}
		
		public override bool HasController (string categoryName)
		{
			// Only the "VRController" category is known, and only when a bridge exists that has a
			// VR controller.
			switch (categoryName)
			{
			case "VRController":
				return cam != null && cam.GetController<IVRCamController>() != null;
			}
			return false;
		}
		
		public override bool HasControllerValue (string categoryName, string fieldName)
		{
			// Any exception from the lookup, whether for an unknown category, an unknown field or
			// otherwise, counts as the value not being there.
			try {
				GetControllerValue<object>(categoryName, fieldName);
			} catch {
				return false;
			}
			return true;
		}
		
		public override T GetControllerValue<T> (string categoryName, string fieldName)
		{
			return PerformGetControllerValue<T>(categoryName, fieldName);
		}
		
		#endregion

		#region GetControllerValue
		
		private T PerformGetControllerValue <T>(string categoryName, string fieldName)
		{
			IVRCamController controller;
			switch (categoryName)
			{
			// Returns one of three VR controller fields, boxed and then cast to T; a T that does
			// not match the field's type throws an InvalidCastException. Any other category or
			// field reaches the exception below.
			case "VRController":
				controller = cam.GetController<IVRCamController>();
				if(controller != null) {
					switch(fieldName) {
					case "SDKName":
						return (T)(object) controller.SDKName;
					case "StereoEnabled":
						return (T)(object) controller.StereoEnabled;
					case "HeadTrackingEnabled":
						return (T)(object) controller.HeadTrackingEnabled;
					}
				}
				break;
			}
			
			throw new Exception(string.Format("Unable to find field: '{0}' for category: '{1}'", fieldName, categoryName));
		}
		
		#endregion
		
		#region Message Handling
		
		private void OnMessageRequestReceivedEvent (object callingObject, string contentName, string categoryName, string methodName, object[] parameters)
		{
			// A message naming content is handled only when the name equals this config's name; a
			// message with no name is handled only by the viewer manager's current viewer.
			if(!string.IsNullOrEmpty(contentName) && config.Name != contentName) {
				return;
			}
			
			if(string.IsNullOrEmpty(contentName) && this != BelmevelSceneControllers.SharedStatus.ViewerManager.CurrentViewer) {
				return;
			}
			
			switch(categoryName) {
			case "Viewer":
				HandleViewerMessage(methodName, parameters);
				break;
			case "VRController":
				HandleVRControllerMessage(methodName, parameters);
				break;
			}
		}
		
		private void HandleViewerMessage (string methodName, object[] parameters)
		{
			switch(methodName) {
			case "SetCameraPosition":
				// At least two parameters are required; each is turned into a string with
				// ToString, and a third is passed on only when present and not null.
				if(parameters != null && parameters.Length > 1) {
					SetCameraPosition(parameters[0] == null ? null : parameters[0].ToString(), 
					                  parameters[1] == null ? null : parameters[1].ToString(), 
					                  parameters.Length > 2 && parameters[2] != null ? parameters[2].ToString() : null);
				}
				break;
			case "ActivateWebCam":
				IWebCamController webCamController = cam == null ? null : cam.GetController<IWebCamController>();
				if(webCamController != null) {
					bool state = true;
					// A missing or null first parameter enables the webcam; otherwise its string
					// goes to StringConverter.GetBool with true as the default.
					if(parameters != null && parameters.Length > 0 && parameters[0] != null) {
						state = StringConverter.GetBool(parameters[0].ToString(), state);
					}
					webCamController.Enabled = state;
				}
				break;
			case "SetControlMode":
				ICameraControlsController controller = cam == null ? null : cam.GetController<ICameraControlsController>();
				if(controller != null) {
					CameraControlMode? mode = null;
					// A missing parameter gives an empty string; when TryImportEnum does not
					// produce a mode, the control mode is left unchanged.
					string modeStr = parameters != null && parameters.Length > 0 && parameters[0] != null ? parameters[0].ToString() : string.Empty;
					CameraControlMode modeEnum;
					if(StringConverter.TryImportEnum(modeStr, out modeEnum)) {
						mode = modeEnum;
					}
					
					if(mode.HasValue) {
						controller.SetControlMode(mode.Value);
					}
				}
				break;
			}
		}
		
		#endregion
		
		#region Handle VR Controller Messages
		
		private void HandleVRControllerMessage (string methodName, object[] parameters)
		{
			switch(methodName) {
			case "SetVREnabled":
				IVRCamController controller = cam == null ? null : cam.GetController<IVRCamController>();
				if(controller != null) {
					// VR defaults to on; the chosen value is applied to both stereo rendering and
					// head tracking.
					bool allow = true;
					if(parameters != null && parameters.Length > 0 && parameters[0] != null) {
						allow = StringConverter.GetBool(parameters[0].ToString(), allow);
					}
					
					if(allow) {
						controller.StereoEnabled = allow;
						controller.HeadTrackingEnabled = allow;
					} else {
						controller.StereoEnabled = allow;
						controller.HeadTrackingEnabled = allow;
					}
				}
				break;
			}
		}
			
		#endregion
		
		#region Internal Methods

		private void SetCameraPosition (string x, string y, string z = null)
		{
			// Two values set x and z and keep the current height; three set x, y and z. Any value
			// float.TryParse rejects aborts without moving the camera, so ("1", "2") moves to x 1,
			// z 2, while ("1", "a") does nothing.
			if(x == null || y == null)
				return;
			
			float xx, yy;
			if(!float.TryParse(x, out xx)) {
				return;
			}
			
			if(!float.TryParse(y, out yy)) {
				return;
			}
			
			float? zz = null;
			float zzz;
			if(z != null) {
				if(!float.TryParse(z, out zzz)) {
					return;
				}
				zz = zzz;
			}
			
			if(zz == null) {
				SetCameraPositionXZ(xx, yy);
			} else {
				SetCameraPosition(xx, yy, zz.Value);
			}
		}
		
		private void SetCameraPosition (Vector3 pos)
		{
			SetCameraPosition(pos.x, pos.y, pos.z);
		}
		
		private void SetCameraPositionXZ (float x, float z)
		{
			if(cam == null || cam.GetController<ICamPositionController>() == null) {
				return;
			}

			// The offset's y is subtracted here because the three-value overload adds it back, so
			// the height is kept: with height 5 and offset y 2, 3 is passed and 5 is written.
			float yy = cam.GetController<ICamPositionController>().Position.y;
			if(camOffset != null) {
				yy -= camOffset.Value.y;
			}
			
			SetCameraPosition(x, yy, z);
		}
		
		private void SetCameraPositionXZ (Vector2 pos)
		{
			SetCameraPositionXZ(pos.x, pos.y);
		}
		
		private void SetCameraPosition(float x, float y, float z)
		{
			ICamPositionController controller = cam == null ? null : cam.GetController<ICamPositionController>();
			if(controller != null) {
				Vector3 pos = new Vector3(x, y, z);
				
				if(camOffset != null) {
					pos += camOffset.Value;
				}
				controller.Position = pos;
			}
		}
		
		private void RegisterListeners()
		{
			// Removing the handlers first means a repeated call never subscribes them twice.
			UnregisterListeners();
			
			if(cam != null) {
				IVRCamController vrController = cam.GetController<IVRCamController>();
				if(vrController != null) {
					vrController.StereoModeChangedEvent +=  OnIVRCamControllerStereoModeChangedEvent;
					vrController.HeadTrackingModeChangedEvent +=  OnIVRCamControllerHeadTrackingModeChangedEvent;
					vrController.VRDeviceClickTriggeredEvent +=  OnIVRCamControllerVRDeviceClickTriggeredEvent;
				}
			}
		}
		
		private void UnregisterListeners()
		{
			if(cam != null) {
				IVRCamController vrController = cam.GetController<IVRCamController>();
				if(vrController != null) {
					vrController.StereoModeChangedEvent -=  OnIVRCamControllerStereoModeChangedEvent;
					vrController.HeadTrackingModeChangedEvent -=  OnIVRCamControllerHeadTrackingModeChangedEvent;
					vrController.VRDeviceClickTriggeredEvent -=  OnIVRCamControllerVRDeviceClickTriggeredEvent;
				}
			}
		}
		
		private void OnIVRCamControllerStereoModeChangedEvent (IVRCamController controller, bool stereoEnabled)
		{
			// These three handlers forward VR controller events as "VRController" controller
			// events; stereo and head tracking changes carry the new flag as their only parameter,
			// while a device click carries none.
			RaiseOnControllerEvent(this, "VRController", "StereoModeChanged", stereoEnabled);
		}

		private void OnIVRCamControllerHeadTrackingModeChangedEvent (IVRCamController controller, bool headTrackingEnabled)
		{
			RaiseOnControllerEvent(this, "VRController", "HeadTrackingModeChanged", headTrackingEnabled);
		}
		
		private void OnIVRCamControllerVRDeviceClickTriggeredEvent ()
		{
			RaiseOnControllerEvent(this, "VRController", "VRDeviceClickTriggered");
		}
		
		#endregion
	}
}
