using System;
using System.Collections;
using eldalio;
using eldalio.Modules;
using UnityEngine;

namespace Zenvoro.Content
{
	/// <summary>
	/// A base SceneViewer implementation - contains some basic functionality that is expected of a scene viewer - like dispatching tracking scene events.
	/// </summary>
	public abstract class SceneViewer : LoaderModuleBehaviour, ISceneViewer
	{
		#region ISceneViewer implementation
		/// <summary>
		/// These events have no default handler, so the Raise methods check for null.
		/// </summary>
		public event SceneViewerTrackingSceneStateChanged TrackingSceneStateChangedEvent;
		public event SceneViewerControllerEvent OnControllerEvent;

		public virtual IViewConfig Config { get { return config; } }
		
		/// <summary>
		/// Defaults to true. A viewer with a real tracking state overrides this.
		/// </summary>
		public virtual bool IsTrackingScene { get { return true; } }
		#endregion

		protected IViewConfig config;

		protected abstract override IEnumerator InitOperation (LoaderModuleProgressCB progressCB);

		protected abstract override IEnumerator UninitOperation (LoaderModuleProgressCB progressCB);

		protected abstract override IEnumerator LoadOperation (LoaderModuleProgressCB progressCB);

		protected abstract override IEnumerator UnloadOperation (LoaderModuleProgressCB progressCB);

		public abstract Camera GetPrimaryCam ();

		/// <summary>
		/// Raises the tracking scene state changed event.
		/// </summary>
		/// <param name="viewer">Viewer.</param>
		/// <param name="isTrackingScene">If set to <c>true</c> is tracking scene.</param>
		protected void RaiseTrackingSceneStateChangedEvent(ISceneViewer viewer, bool isTrackingScene)
		{
			if (TrackingSceneStateChangedEvent != null) {
				TrackingSceneStateChangedEvent (viewer, isTrackingScene);
			}
		}
		
		/// <summary>
		/// Allow the viewer to adjust anything it needs to with the current view config
		/// </summary>
		/// <param name="config">Config.</param>
		public virtual void SetViewConfig (IViewConfig config)
		{
			// Only stores the config. Derived viewers read it in LoadOperation.
			this.config = config;
		}
		
		/// <summary>
		/// Determines if the viewer can handle the specified config, though not per se - this method may just return false if we dont want to switch to this scene viewer - but is just used for the garbage bin.
		/// </summary>
		/// <returns><c>true</c> if this instance can handle the specified config; otherwise, <c>false</c>.</returns>
		/// <param name="config">Config.</param>
		public virtual bool CanHandleConfig (IViewConfig config)
		{
			// Returns false unless a derived viewer claims the config.
			return false;	
		}
		
		/// <summary>
		/// Sets the camera render layers - default is all layers, which wont be of much use if using implicit layers.
		/// </summary>
		/// <param name="layers">Layers.</param>
		public virtual void SetRenderLayers (LayerMask layers)
		{
		}
		
		public virtual bool HasController (string categoryName)
		{
			return false;
		}
		
		/// <summary>
		/// The base viewer has no controllers, so both lookups throw unless a derived viewer
		/// overrides them.
		/// </summary>
		public virtual bool HasControllerValue (string categoryName, string fieldName)
		{
			throw new NotImplementedException("Current viewer doesn't support controllers");
		}
		
		public virtual T GetControllerValue <T>(string categoryName, string fieldName)
		{
			throw new NotImplementedException("Current viewer doesn't support controllers");
		}

		/// <summary>
		/// Raises the one controller event.
		/// </summary>
		/// <param name="viewer">Viewer.</param>
		/// <param name="category">Category.</param>
		/// <param name="eventName">Event name.</param>
		/// <param name="parameters">Parameters.</param>
		protected void RaiseOnControllerEvent(ISceneViewer viewer, string category, string eventName, params object[] parameters)
		{
			if(OnControllerEvent != null) {
				OnControllerEvent(viewer, category, eventName, parameters);
			}
		}
	}
}
