/*
 * Relays messages between the shared MessageManager and the web page bridge while the component is
 * enabled. Instruction requests from the page are forwarded as interaction requests. Content
 * messages are folded into game, input and viewer state, and two coroutines push that state to the
 * page at the end of each frame once its document is ready. Messages that are not absorbed go to
 * the page as raw content events. Game and input state collect changes between pushes and are
 * reset after each push. Viewer states persist and are sent only when their JSON has changed, and
 * build info is sent once per enable.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using eldalio.ProcessedInput;
using Zenvoro.Content;
using Zenvoro.Content.ARP;

namespace belmevel.Internal
{
	public class JSMessageBridgeBehaviour : MonoBehaviour {
		Coroutine gameStateCoroutine;
		Coroutine buildInfoCoroutine;
		GameState gameState;
		InputState inputState;
		/// <summary>
		/// Stays null until the build info has been sent, which ends the build info coroutine.
		/// </summary>
		BuildInfo? buildInfo;
		/// <summary>
		/// Viewer entries are matched by name, and the collection reports whether its JSON changed
		/// since it was last read.
		/// </summary>
		JSONStringGeneratorCollection<ViewerState> viewerStates = new JSONStringGeneratorCollection<ViewerState>();


		#region Overrides

		#endregion

		#region Properties

		IARPCoherentBridge WebBridge
		{
			get
			{
				return ARPCoherentControllerManager.SharedInstance.WebBridge;
			}
		}
		
		#endregion

		#region Code

		/// <summary>
		/// Event subscriptions and coroutines are undone in OnDisable, so enabling and disabling in
		/// pairs never leaves duplicate handlers.
		/// </summary>
		void OnEnable()
		{
			WebBridge.ContentInstructionRequest += OnContentInstructionRequestEvent;
			MessageManager.SharedInstance.ContentMessageReceivedEvent += OnContentMessageReceivedEvent;

			gameStateCoroutine = StartCoroutine(UpdateGameStateAtEndOfFrame());
			buildInfoCoroutine = StartCoroutine(UpdateBuildInfoAtEndOfFrame());
		}

		void OnDisable()
		{
			WebBridge.ContentInstructionRequest -= OnContentInstructionRequestEvent;
			MessageManager.SharedInstance.ContentMessageReceivedEvent -= OnContentMessageReceivedEvent;

			if (gameStateCoroutine != null)
			{
				StopCoroutine(gameStateCoroutine);
				gameStateCoroutine = null;
			}

			if (buildInfoCoroutine != null)
			{
				StopCoroutine(buildInfoCoroutine);
				buildInfoCoroutine = null;
			}
		}

		void OnContentInstructionRequestEvent(string contentName, string category, string methodName, object[] parameters)
		{
            MessageManager.SharedInstance.SendInteractionRequest(null, contentName, category, methodName, parameters);
		}

		void OnContentMessageReceivedEvent(object callingObject, string contentName, string categoryName, string methodName, params object[] parameters)
		{
			// Empty text replaces a null content name before it is forwarded or matched against
			// viewer names.
			if (contentName == null) contentName = string.Empty;

			int updateResult;

			// A result of 1 means the message was absorbed into state, and 0 means it goes to the
			// page as a raw event. For the input category, 0 becomes -1, so unrecognised input
			// messages are dropped instead of forwarded.
			switch (categoryName)
			{
				case "InternalInput":
					updateResult = UpdateInputStateObject(callingObject, contentName, categoryName, methodName, parameters);
					if (updateResult == 0)
					{
						updateResult = -1;
					}
					break;
				default:
					// A Viewer message that is not handled still returns 0 and is forwarded. For
					// example, "SetBearing" with a non-float argument is forwarded.
					updateResult = UpdateGameStateObject(callingObject, contentName, categoryName, methodName, parameters);
					break;
			}

			if (updateResult == 0)
			{
				WebBridge.NotifyContentEvent(contentName, categoryName, methodName, parameters);
			}
		}

		IEnumerator UpdateGameStateAtEndOfFrame()
		{
			while (true)
			{
				yield return new WaitForEndOfFrame();

				// Until the document is ready, nothing is sent and game and input state keep
				// collecting changes.
				if (!ARPCoherentControllerManager.SharedInstance.DocumentReady)
				{
					continue;
				}

				inputState.CaptureFrame = Time.frameCount;

				WebBridge.NotifyGameState(gameState);
				WebBridge.NotifyInputState(inputState);

				// Both states are reset after sending, so each push carries only the changes since
				// the last push.
				gameState.Reset();
				inputState.Reset();

				if (viewerStates.JSONStringUpdated)
				{
					WebBridge.NotifyViewerState(viewerStates.GetJSONString());
				}
			}
		}

		IEnumerator UpdateBuildInfoAtEndOfFrame()
		{
			// Waits frame by frame for the document, sends the build info once, and the loop then
			// ends because buildInfo is set.
			while (buildInfo == null)
			{
				while (!ARPCoherentControllerManager.SharedInstance.DocumentReady)
				{
					yield return new WaitForEndOfFrame();
				}

				buildInfo = new BuildInfo(ARPAppHelper.CurrentAppInfo);
				WebBridge.NotifyBuildInfo(buildInfo.Value);
			}
		}

		/// <summary>
		/// Returns 1 for every recognised Viewer method, except SetBearing and UpdateCurrentTrigger
		/// without usable arguments, and for every VRController method, and 0 for anything else.
		/// </summary>
		int UpdateGameStateObject(object callingObject, string contentName, string categoryName, string methodName, object[] parameters)
		{
			int updateResult = 0;
			bool independent;
			ViewerState viewerState;
			ViewerState foundViewerState;

			string sdkName;
			bool? stereoModeEnabled;
			bool? headTrackingEnabled;

			switch (categoryName)
			{
				case "Viewer":
					switch (methodName)
					{
						case "Created":
							if (parameters != null && parameters.Length > 0)
							{
								ISceneViewer viewer = parameters[0] as ISceneViewer;
								if (viewer != null)
								{
									// A viewer whose name is already recorded is ignored, so a
									// repeated Created message does not add a duplicate.
									if (!viewerStates.Contains(v => v.Name == viewer.Config.Name))
									{
										// The second parameter marks the viewer as independent;
										// only a non-independent viewer is recorded as primary.
										independent = (bool) parameters[1];
										viewerState = new ViewerState();
										viewerState.Name = viewer.Config.Name;
										viewerState.Type = viewer.Config.Type.ToString();
										viewerState.IsPrimary = !independent;
										viewerStates.Add(viewerState);
									}
								}
							}
							updateResult = 1;
							break;
						case "Loaded":
							if (parameters != null && parameters.Length > 0)
							{
								ISceneViewer viewer = parameters[0] as ISceneViewer;
								foundViewerState = viewerStates.Find(v => v.Name == viewer.Config.Name);
								if (foundViewerState != null)
								{
									if (viewer.HasController("VRController"))
									{
										sdkName = null;
										stereoModeEnabled = null;
										headTrackingEnabled = null;
										// A read that throws skips the reads after it; values read
										// before the failure are still stored.
										try {
											sdkName = viewer.GetControllerValue<string>("VRController", "SDKName");
											stereoModeEnabled = viewer.GetControllerValue<bool>("VRController", "StereoEnabled");
											headTrackingEnabled = viewer.GetControllerValue<bool>("VRController", "HeadTrackingEnabled");
										}
										catch{}

										if (!string.IsNullOrEmpty(sdkName))
										{
											foundViewerState.ControllerJSON("VRController", true)["SDKName"] = sdkName;
										}
										if (stereoModeEnabled != null)
										{
											foundViewerState.ControllerJSON("VRController", true)["StereoEnabled"] = stereoModeEnabled.Value;
										}
										if (headTrackingEnabled != null)
										{
											foundViewerState.ControllerJSON("VRController", true)["HeadTrackingEnabled"] = headTrackingEnabled.Value;
										}
									}
								}
							}
							updateResult = 1;
							break;
						case "WillDestroy":
							if (parameters != null && parameters.Length > 0)
							{
								ISceneViewer viewer = parameters[0] as ISceneViewer;
								viewerStates.Remove(v => v.Name == viewer.Config.Name);
							}
							updateResult = 1;
							break;
						case "SetBearing":
							if (parameters != null && parameters.Length > 0 && parameters[0] is float)
							{
								// The message's content name picks the viewer entry, and the
								// bearing is also copied into the per-frame game state.
								viewerStates.UpdateValue(v => v.Name == contentName, v => v.Bearing = (float) parameters[0]);
								gameState.Viewer_Bearing = (float) parameters[0];
								updateResult = 1;
							}
							break;
						case "UpdateCurrentTrigger":
							if (parameters != null && parameters.Length > 0)
							{
								viewerStates.UpdateValue(v => v.Name == contentName, v => v.Trigger = parameters[0] == null ? null : parameters[0].ToString());
								gameState.Viewer_Trigger = parameters[0] == null ? null : parameters[0].ToString();
								updateResult = 1;
							}
							break;
					}
					break;

				case "VRController":
					switch (methodName)
					{
						case "StereoModeChanged":
							if (parameters != null && parameters.Length > 0)
							{
								viewerStates.UpdateValue(v => v.Name == contentName, v => v.ControllerJSON("VRController", true)["StereoEnabled"] = (bool) parameters[0]);
							}
							updateResult = 1;
							break;
						case "HeadTrackingModeChanged":
							if (parameters != null && parameters.Length > 0)
							{
								viewerStates.UpdateValue(v => v.Name == contentName, v => v.ControllerJSON("VRController", true)["HeadTrackingEnabled"] = (bool) parameters[0]);
							}
							updateResult = 1;
							break;
						// Any other VRController method is absorbed with no state change, so it is
						// never forwarded to the page.
						default:
							updateResult = 1;
							break;
					}
					break;
			}

			return updateResult;
		}

		/// <summary>
		/// Returns 1 only when the first parameter has the expected event-args type for
		/// TouchUpdated or LookUpdated; otherwise 0, which the caller turns into -1.
		/// </summary>
		int UpdateInputStateObject(object callingObject, string contentName, string categoryName, string methodName, object[] parameters)
		{
			int updateResult = 0;
			ThreeDInputWatcher.TouchEventArgs touchArgs;
			GameObject initialObj, currentObj;
			ITouch currentTouch;
			Vector2 pixelPos;
			Vector3 worldPos;
			BelmevelInputProviderBehaviour inputProvider;
			ThreeDInputWatcher.LookEventArgs lookArgs;
			GameObject lookObj;
			Vector3 lookWorldPos;

			switch (methodName)
			{
				case "TouchUpdated":
					if (parameters != null && parameters.Length > 0)
					{
						touchArgs = parameters[0] as ThreeDInputWatcher.TouchEventArgs;
						if (touchArgs != null)
						{
							initialObj = touchArgs.InitialObj;
							currentObj = touchArgs.Obj;
							currentTouch = touchArgs.Touch;
							pixelPos = currentTouch.CurrentPos;
							// The world position is zero when the touch is over no object.
							worldPos = currentObj == null ? Vector3.zero : touchArgs.WorldPos;
		
							inputProvider = InputController.SharedStatus.InputProvider as BelmevelInputProviderBehaviour;
							// The position is converted to page coordinates only when the active
							// input provider is a BelmevelInputProviderBehaviour; otherwise
							// Unity's pixel position is sent.
							if (inputProvider != null) pixelPos = inputProvider.UnityTouchPosToJSTouchPos(pixelPos);
							
							inputState.InitialTouchGO = initialObj == null ? string.Empty : initialObj.name;
							inputState.CurrentTouchGO = currentObj == null ? string.Empty : currentObj.name;
							// The int cast truncates toward zero, so 12.7 becomes 12.
							inputState.TouchCoordX = (int) pixelPos.x;
							inputState.TouchCoordY = (int) pixelPos.y;
							inputState.TouchWorldPosX = worldPos.x;
							inputState.TouchWorldPosY = worldPos.y;
							inputState.TouchWorldPosZ = worldPos.z;
							inputState.TouchDuration = currentTouch.TapDuration;
							switch (currentTouch.CurrentState)
							{
								case TouchState.Down:
									inputState.State = (int)InputState.TouchState.TouchDown;
									break;
								case TouchState.Active:
									inputState.State = (int)InputState.TouchState.Touching;
									break;
								case TouchState.Up:
									inputState.State = (int)InputState.TouchState.TouchUp;
									break;
								default:
									inputState.State = (int)InputState.TouchState.Inactive;
									break;
							}

							updateResult = 1;
						}
					}
					break;
				case "LookUpdated":
					if (parameters != null && parameters.Length > 0)
					{
						lookArgs = parameters[0] as ThreeDInputWatcher.LookEventArgs;
						if (lookArgs != null)
						{
							lookObj = lookArgs.Obj;
							lookWorldPos = lookObj == null ? Vector3.zero : lookArgs.WorldPos;
							
							inputState.CurrentLookGO = lookObj == null ? string.Empty : lookObj.name;
							inputState.LookWorldPosX = lookWorldPos.x;
							inputState.LookWorldPosY = lookWorldPos.y;
							inputState.LookWorldPosZ = lookWorldPos.z;

							updateResult = 1;
						}
					}
					break;
			}

			return updateResult;
		}
		#endregion
	}
}
