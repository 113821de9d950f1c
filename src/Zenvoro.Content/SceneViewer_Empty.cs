/*
 * Provides a viewer whose only job is to own a blank camera: initialization builds a camera under
 * this object that draws no layers, and uninitialization destroys it, while load and unload do
 * nothing. It reports that it is not tracking a scene and accepts only configs of the empty view
 * type.
 */
using System;
using System.Collections;
using eldalio;
using eldalio.Modules;
using Zenvoro.Content.ARP;
using UnityEngine;

namespace Zenvoro.Content
{
	/// <summary>
	/// A basic scene viewer that does practically nothing, except render to a blank camera - effectively the garbage bin for stray tracking images.
	/// </summary>
	[SceneViewerFactory(ViewType.Empty)]
	public class SceneViewer_Empty : SceneViewer, ISceneViewer_Empty
	{
		private Camera cam;

		#region ISceneViewer implementation
		public override bool IsTrackingScene {
			get {
				return false;
			}
		}
		
		public override bool CanHandleConfig (IViewConfig config)
		{
			if(config == null) {
				return false;
			}
			
			if(config.Type != ViewType.Empty) {
				return false;
			}
			
			return true;
		}

		protected override IEnumerator InitOperation (LoaderModuleProgressCB progressCB)
		{
			cam = new GameObject("SceneViewer_Empty-Cam")
				.AddComponent<Camera>();
			// A culling mask of zero renders no layers, so the camera only clears the screen to
			// the opaque black background.
			cam.cullingMask = 0;
			cam.backgroundColor = new Color(0, 0, 0, 1);
			cam.depth = 999;
			cam.transform.parent = transform;
			
			cam.gameObject.AddComponent<AudioListener>();
			// In the editor, the camera is placed one depth below a camera found on a
			// CoherentUIView, so that view draws over it.
			if(UnityEngine.Application.isEditor) {
				CoherentUIView coherentView = FindObjectOfType<CoherentUIView>();
				if(coherentView != null && coherentView.GetComponent<Camera>() != null) {
					cam.depth = coherentView.GetComponent<Camera>().depth - 1;
				}
			}
			
			return null;
		}

		protected override IEnumerator UninitOperation (LoaderModuleProgressCB progressCB)
		{
			if(cam != null) {
				GameObject.Destroy(cam.gameObject);
			}
			
			return null;
		}

		protected override IEnumerator LoadOperation (LoaderModuleProgressCB progressCB)
		{
			return null;
		}

		protected override IEnumerator UnloadOperation (LoaderModuleProgressCB progressCB)
		{
			return null;
		}
		
		public override Camera GetPrimaryCam ()
		{
			return cam;
		}
		#endregion
	}
}
