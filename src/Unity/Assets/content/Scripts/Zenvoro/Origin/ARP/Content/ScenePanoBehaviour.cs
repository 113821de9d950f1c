using UnityEngine;

using eldalio.Operations;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// A panorama (LoadOp_Pano): shows and hides its sphere with the content inside it and its video, and keeps
	/// the view it is seen through (a standard camera moved by gyro or drag, in VR or not).
	/// </summary>
	public class ScenePanoBehaviour : MonoBehaviour, ISceneContentInteraction, ISceneContentInteraction_Pano
	{
		public IViewConfig PanoViewCfg;
		public SceneContentInteraction_Video VideoInteraction;
		public bool ShowOnStart;
		public ISceneContent[] PanoContent;
		
		public CameraControlMode ControlMode = CameraControlMode.Gyro;
		public bool VRModeState;
		
		void Start()
		{
			if (ShowOnStart)
				ShowPano();
		}
		
		public void ShowPano()
		{
			gameObject.SetActive(true);
			SetContentActive(true);
			
			if (VideoInteraction != null)
				VideoInteraction.PlayVideo(true);
		}
		
		public void HidePano()
		{
			if (VideoInteraction != null)
				VideoInteraction.PauseVideo();
			
			SetContentActive(false);
			gameObject.SetActive(false);
		}
		
		public void SetGyroMode()
		{
			ControlMode = CameraControlMode.Gyro;
		}
		
		public void SetDragMode()
		{
			ControlMode = CameraControlMode.ManualRotation;
		}
		
		public void SetVRModeState(bool toState)
		{
			VRModeState = toState;
		}
		
		private void SetContentActive(bool toState)
		{
			for (int i = 0; PanoContent != null && i < PanoContent.Length; i++)
			{
				if (PanoContent[i] != null)
					PanoContent[i].IsActive = toState;
			}
		}
		
		public ISimpleOp GetUnloadOp()
		{
			VideoInteraction = null;
			PanoContent = null;
			return null;
		}
	}
}
