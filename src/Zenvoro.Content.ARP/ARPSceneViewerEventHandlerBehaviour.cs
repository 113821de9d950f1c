/*
 * Forwards the viewer lifecycle and controller events of a SceneViewerManager to the shared
 * content message manager. It also shows or hides the loaded ARP player depending on whether the
 * current viewer is tracking its scene. Awake finds the managers, OnEnable subscribes and binds to
 * the manager's current viewer, and OnDisable undoes both. Content events are hooked on each
 * viewer when it is created and unhooked when it is destroyed. The tracking event is hooked only
 * on currentViewer, and SetCurrentViewer moves that hook.
 */
using UnityEngine;

using eldalio.Modules;

namespace Zenvoro.Content.ARP
{
    public class ARPSceneViewerEventHandlerBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Can be set in the Inspector; if it is left null, Awake falls back to a
        /// SceneViewerManager on the same GameObject.
        /// </summary>
        public SceneViewerManager ViewerManager = null;
        
        private ISceneViewer currentViewer = null;
        
        /// <summary>
        /// Found scene-wide in Awake and may stay null; then no ARP loaded events are hooked and
        /// the visibility helpers return early.
        /// </summary>
        private IChannelSequenceManager ChannelManager = null;

        private void Awake()
        {
            ChannelManager = FindObjectOfType<ChannelSequenceBehaviour>();
            
            if (ViewerManager == null)
            {
                ViewerManager = GetComponent<SceneViewerManager>();
            }
            
            if (ViewerManager == null)
            {
                Debug.LogWarning("No ViewerManager attached.");
                // This removes only this component, not the GameObject, which is why OnEnable and
                // OnDisable still check ViewerManager for null.
                Destroy(this);
            }
        }

        void OnEnable () 
        {
            if (ViewerManager != null)
            {
                ViewerManager.ViewerCreatedEvent += OnViewerCreatedEvent;
                ViewerManager.ViewerWillDestroyEvent += OnViewerWillDestroyEvent;
                ViewerManager.ViewerDestroyedEvent += OnViewerDestroyedEvent;
                ViewerManager.ViewerSwitchedEvent += OnViewerSwitchedEvent;

                // Binds to whichever viewer is already current, because a switch that happened
                // while this component was disabled was never observed.
                SetCurrentViewer(ViewerManager.CurrentViewer);
            }

            if (ChannelManager != null)
            {
                ChannelManager.ARPLoadedEvent += OnARPLoadedEvent;
            }
        }
		
        void OnDisable () 
        {
            if (ViewerManager != null)
            {
                ViewerManager.ViewerCreatedEvent -= OnViewerCreatedEvent;
                ViewerManager.ViewerWillDestroyEvent -= OnViewerWillDestroyEvent;
                ViewerManager.ViewerDestroyedEvent -= OnViewerDestroyedEvent;
                ViewerManager.ViewerSwitchedEvent -= OnViewerSwitchedEvent;

                // Drops the tracking subscription so a disabled component no longer changes player
                // visibility.
                SetCurrentViewer(null);
            }

            if (ChannelManager != null)
            {
                ChannelManager.ARPLoadedEvent -= OnARPLoadedEvent;
            }
        }
        
        /// <summary>
        /// Unsubscribes the old viewer before subscribing the new one, so at most one viewer drives
        /// visibility; passing the same viewer again still leaves a single subscription, and
        /// passing null just unsubscribes.
        /// </summary>
        private void SetCurrentViewer(ISceneViewer toViewer)
        {
            if (currentViewer != null)
            {
                currentViewer.TrackingSceneStateChangedEvent -= OnTrackingSceneStateChangedEvent;
            }

            currentViewer = toViewer;
            
            if (currentViewer != null)
            {
                currentViewer.TrackingSceneStateChangedEvent += OnTrackingSceneStateChangedEvent;
            }
        }
        
        /// <summary>
        /// Acts on the player the channel manager currently reports as loaded, and does nothing if
        /// there is no manager or no loaded player.
        /// </summary>
        private void AttemptToSetLoadedPlayerVisibility(bool toState)
        {
            if (ChannelManager == null)
            {
                return;
            }

            AttemptToSetPlayerVisibility(ChannelManager.LoadedARPPlayer, toState);
        }

        private void AttemptToSetPlayerVisibility(IARPScenePlayer player, bool toState)
        {
            if (player == null)
            {
                return;
            }

            if (toState)
            {
                player.Show();
            }
            else
            {
                player.Hide();
            }
        }
        
        /// <summary>
        /// Content events are hooked on every created viewer, not only the current one; viewers
        /// created while this component is disabled are not hooked at all.
        /// </summary>
        private void OnViewerCreatedEvent (ISceneViewer viewer, bool independent)
        {
            viewer.ModuleContentLoadedEvent += OnViewerLoadedEvent;
            viewer.ModuleContentLoadFailedEvent += OnViewerLoadFailedEvent;
            viewer.ModuleContentUnloadedEvent += OnViewerUnloadedEvent;
            viewer.ModuleContentUnloadFailedEvent += OnViewerUnloadFailedEvent;
            
            viewer.OnControllerEvent += OnViewerControllerEvent;
            
            // The message is keyed by the viewer's config name with category "Viewer" and event
            // "Created", and carries the viewer and the independent flag.
            belmevel.Internal.MessageManager.SharedInstance.SendContentMessage(
                this, viewer.Config.Name, "Viewer", "Created", viewer, independent);
        }
        
        private void OnViewerLoadedEvent (ILoaderModule module)
        {
            // These module handlers expect every module raising them to be an ISceneViewer, since
            // viewer.Config is read without a null check.
            ISceneViewer viewer = module as ISceneViewer;
            
            belmevel.Internal.MessageManager.SharedInstance.SendContentMessage(
                this, viewer.Config.Name, "Viewer", "Loaded", viewer);

            // Resets Unity's cached graphics state after new content has loaded.
            GL.InvalidateState();
        }

        private void OnViewerLoadFailedEvent (ILoaderModule module, System.Exception ex)
        {
            ISceneViewer viewer = module as ISceneViewer;

            belmevel.Internal.MessageManager.SharedInstance.SendContentMessage(
                this, viewer.Config.Name, "Viewer", "LoadFailed", viewer );
        }
        
        private void OnViewerUnloadedEvent (ILoaderModule module)
        {
            ISceneViewer viewer = module as ISceneViewer;
            
            belmevel.Internal.MessageManager.SharedInstance.SendContentMessage(
                this, viewer.Config.Name, "Viewer", "Unloaded", viewer );
        }

        private void OnViewerUnloadFailedEvent (ILoaderModule module, System.Exception ex)
        {
            ISceneViewer viewer = module as ISceneViewer;
            
            belmevel.Internal.MessageManager.SharedInstance.SendContentMessage(
                this, viewer.Config.Name, "Viewer", "UnloadFailed", viewer );
        }

        private void OnViewerWillDestroyEvent (ISceneViewer viewer, bool independent)
        {
            belmevel.Internal.MessageManager.SharedInstance.SendContentMessage(
                this, viewer.Config.Name, "Viewer", "WillDestroy", viewer, independent );
        }

        /// <summary>
        /// Mirrors the subscriptions made in OnViewerCreatedEvent so the destroyed viewer holds no
        /// references back to this component.
        /// </summary>
        private void OnViewerDestroyedEvent (ISceneViewer viewer, bool independent)
        {
            viewer.ModuleContentLoadedEvent -= OnViewerLoadedEvent;
            viewer.ModuleContentLoadFailedEvent -= OnViewerLoadFailedEvent;
            viewer.ModuleContentUnloadedEvent -= OnViewerUnloadedEvent;
            viewer.ModuleContentUnloadFailedEvent -= OnViewerUnloadFailedEvent;
            
            viewer.OnControllerEvent -= OnViewerControllerEvent;
            
            belmevel.Internal.MessageManager.SharedInstance.SendContentMessage(
                this, viewer.Config.Name, "Viewer", "Destroyed", viewer, independent);
        }
        
        /// <summary>
        /// Switches reported with newViewer false are ignored, so currentViewer and its tracking
        /// subscription stay as they were.
        /// </summary>
        private void OnViewerSwitchedEvent (ISceneViewer viewer, bool newViewer)
        {
            if (newViewer == false)
            {
                return;
            }
            
            SetCurrentViewer(viewer);
        }

        /// <summary>
        /// Unlike the lifecycle messages, this passes on the viewer's own category and event name
        /// unchanged.
        /// </summary>
        private void OnViewerControllerEvent (ISceneViewer viewer, string category, string eventName, object[] parameters)
        {
            belmevel.Internal.MessageManager.SharedInstance.SendContentMessage(
                this, viewer.Config.Name, category, eventName, parameters);
        }

        private void OnARPLoadedEvent (string id, IARPSceneController loadedController)
        {
            IARPScenePlayer player = loadedController.Player;

            // A newly loaded player is shown only when a current viewer exists and is tracking its
            // scene; with no current viewer, or one not tracking, it is hidden.
            AttemptToSetPlayerVisibility(player, (currentViewer != null && currentViewer.IsTrackingScene));
        }

        /// <summary>
        /// Only currentViewer is subscribed, so the viewer argument is not needed; the player comes
        /// from ChannelManager, not from the event.
        /// </summary>
        private void OnTrackingSceneStateChangedEvent (ISceneViewer viewer, bool isTrackingScene)
        {
            AttemptToSetLoadedPlayerVisibility (isTrackingScene);
        }
    }
}
