using UnityEngine;

using eldalio.Operations;
using belmevel.Internal;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// A panorama (LoadOp_Pano): shows and hides its sphere with the content inside it and its video, seen through
	/// an independent viewer of the scene's SceneViewerManager made from PanoViewCfg (a standard camera moved by
	/// gyro or drag, in VR or not), which the control and VR requests reach by its name.
	/// </summary>
	public class ScenePanoBehaviour : MonoBehaviour, ISceneContentInteraction, ISceneContentInteraction_Pano
	{
		public IViewConfig PanoViewCfg;
		public SceneContentInteraction_Video VideoInteraction;
		public bool ShowOnStart;
		public ISceneContent[] PanoContent;
		public SceneViewerManager ViewerManager;
		
		private ISceneViewer viewer;
		
		void Start()
		{
			if (ShowOnStart)
				ShowPano();
		}
		
		public void ShowPano()
		{
			gameObject.SetActive(true);
			SetContentActive(true);
			
			// Without an assigned manager, the first one found in the scene is used.
			if (ViewerManager == null)
				ViewerManager = FindObjectOfType<SceneViewerManager>();
			// Only one viewer per pano; showing it again keeps the existing viewer.
			if (viewer == null && ViewerManager != null)
				viewer = ViewerManager.CreateIndependentViewer(PanoViewCfg);
			
			if (VideoInteraction != null)
				VideoInteraction.PlayVideo(true);
		}
		
		public void HidePano()
		{
			if (VideoInteraction != null)
				VideoInteraction.PauseVideo();
			
			SetContentActive(false);
			gameObject.SetActive(false);
			UnloadViewer();
		}
		
		public void SetGyroMode()
		{
			SendViewerRequest("Viewer", "SetControlMode", CameraControlMode.Gyro);
		}
		
		public void SetDragMode()
		{
			SendViewerRequest("Viewer", "SetControlMode", CameraControlMode.ManualRotation);
		}
		
		public void SetVRModeState(bool toState)
		{
			SendViewerRequest("VRController", "SetVREnabled", toState);
		}
		
		private void SendViewerRequest(string category, string method, object parameter)
		{
			// PanoViewCfg must be set; its Name addresses the requests to this pano's viewer.
			MessageManager.SharedInstance.SendInteractionRequest(this, PanoViewCfg.Name, category, method, parameter);
		}
		
		private void UnloadViewer()
		{
			if (viewer != null)
				ViewerManager.UnloadIndependentViewer(viewer);
			viewer = null;
		}
		
		private void SetContentActive(bool toState)
		{
			// A null array or null entries are skipped.
			for (int i = 0; PanoContent != null && i < PanoContent.Length; i++)
			{
				if (PanoContent[i] != null)
					PanoContent[i].IsActive = toState;
			}
		}
		
		/// <summary>
		/// Releases the viewer and drops references; returning null means there is no op to wait
		/// for.
		/// </summary>
		public ISimpleOp GetUnloadOp()
		{
			UnloadViewer();
			VideoInteraction = null;
			PanoContent = null;
			return null;
		}
	}
}
