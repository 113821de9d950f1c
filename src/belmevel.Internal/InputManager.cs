using UnityEngine;
using UnityEngine.EventSystems;
using Zenvoro.Content;
using Zenvoro.Content.ARP;
using eldalio.Modules;

namespace belmevel.Internal
{
    //this class simply defines the current input layer to use in BrilaRex, instead of having one generic input provider.
    //This allows us to be more slick with our input. The reason this is here instead of Brilarex.Unity.GameLogic is because
    //it is very Coherent/ Brilarex/ Belmevel specific, and doesn't have much to do with the test platform (hence why it is
    //(in a namespace devoted to Belmevel specific tools, though it wouldn't be much trouble importing it into the other namespaces.)
    
    public class InputManager : MonoBehaviour, IInputManager
    {
        public SceneViewerManager ViewerManager;

        private ISceneViewer curViewer;

        /// <summary>
        /// OnEnable runs before Start. If the manager is only found here, it was null in OnEnable,
        /// so the listeners are registered again below.
        /// </summary>
        private void Start()
        {
            if (ViewerManager == null)
            {
                ViewerManager = FindObjectOfType<SceneViewerManager>();
            }

            RegisterListeners();
            // A viewer that existed before listening began never raises the switched event, so it
            // is treated here as a new one.
            if (ViewerManager != null && ViewerManager.CurrentViewer != null)
            {
                HandleViewerSwitchedEvent(ViewerManager.CurrentViewer, true);
            }
        }

        private void OnEnable()
        {
            RegisterListeners();
        }

        private void OnDisable()
        {
            UnregisterListeners();
        }

        private void RegisterListeners()
        {
            // Unsubscribing first stops repeated calls (OnEnable, then Start) from adding each
            // handler twice.
            UnregisterListeners();
            if (ViewerManager != null)
            {
                ViewerManager.ViewerSwitchedEvent += HandleViewerSwitchedEvent;
                ViewerManager.ViewerCreatedEvent += HandleViewerCreatedEvent;
                ViewerManager.ViewerDestroyedEvent += HandleViewerDestroyedEvent;
            }
        }
        private void UnregisterListeners()
        {
            if (ViewerManager != null)
            {
                ViewerManager.ViewerSwitchedEvent -= HandleViewerSwitchedEvent;
                ViewerManager.ViewerCreatedEvent -= HandleViewerCreatedEvent;
                ViewerManager.ViewerDestroyedEvent -= HandleViewerDestroyedEvent;
            }
        }

        private void HandleViewerSwitchedEvent(ISceneViewer viewer, bool newViewer)
        {
            // Switching back to an existing viewer is ignored. Only new viewers take the input.
            if (!newViewer)
            {
                return;
            }

            SwitchCurViewer(viewer); //important we do this when switching to a new viewer
        }

        //This is completely event driven. Viewer created events give us the opportunity to enable or disable the input manager
        //with the specifications we find when checking the viewer's config. If we get this information, then manually add the
        //physics raycaster issue if not already there. Otherwise, do nothing.

        private void HandleViewerCreatedEvent(ISceneViewer viewer, bool independent)
        {
            // Only independent viewers get content load and unload listeners.
            if (!independent)
            {
                return;
            }

            viewer.ModuleContentLoadedEvent += HandleViewerContentLoadedEvent;
            viewer.ModuleWillUnloadContentEvent += HandleViewerWillUnloadContentEvent;
        }

        private void HandleViewerDestroyedEvent(ISceneViewer viewer, bool independent)
        {
            // Removing a handler that was never added does nothing to a C# event, so no
            // independent check is needed here.
            viewer.ModuleContentLoadedEvent -= HandleViewerContentLoadedEvent;
            viewer.ModuleWillUnloadContentEvent -= HandleViewerWillUnloadContentEvent;
        }

        private void HandleViewerContentLoadedEvent(ILoaderModule module)
        {
            ISceneViewer loadedViewer = module as ISceneViewer;
            if (curViewer == loadedViewer)
            {
                return;
            }

            // Here an unset SupportsInput counts as no. SwitchCurViewer instead falls back to true
            // by default.
            if (loadedViewer.Config.SupportsInput != true )
            {
                //don't do anything
                return;
            }

            SwitchCurViewer(loadedViewer);
        }

        //focus on new viewer (something is being unloaded)
        private void HandleViewerWillUnloadContentEvent(ILoaderModule module)
        {
            ISceneViewer viewerToUnload = module as ISceneViewer;
            // Input falls back to the manager's current viewer only when the viewer being unloaded
            // holds it.
            if (curViewer != viewerToUnload)
            {
                return;
            }

            ResetToPrimaryViewer();
        }

        private void SwitchCurViewer(ISceneViewer toViewer, bool fallbackInputState = true)
        {
            if (curViewer != toViewer)
            {

                //remove from last viewer if need be

                if (curViewer != null)
                {
                    // The raycaster is removed from the old camera so that only one camera takes
                    // raycast hits at a time.
                    Camera lastCam = curViewer.GetPrimaryCam();
                    if (lastCam != null)
                    {
                        PhysicsRaycaster raycaster = lastCam.GetComponent<PhysicsRaycaster>();
                        if (raycaster != null)
                        {
                            Destroy(raycaster);
                        }
                    }
                }

                curViewer = toViewer;

                if (curViewer != null)
                {
                    // When SupportsInput is unset, fallbackInputState decides.
                    if (curViewer.Config.SupportsInput != null? curViewer.Config.SupportsInput.Value : fallbackInputState)
                    {

                        //for the time being, we have to make the physics raycaster on a per-camera basis if the current HUD
                        //can receive input, and manually check (by only activating one camera at once) so that we don't receive
                        //multiple raycast hits
                        
                        Camera newCam = curViewer.GetPrimaryCam();
                        if (newCam != null)
                        {
                            PhysicsRaycaster raycaster = newCam.GetComponent<PhysicsRaycaster>();
                            // An existing raycaster is reused, so a camera never carries two.
                            if (raycaster == null)
                            {
                                raycaster = newCam.gameObject.AddComponent<PhysicsRaycaster>();
                            }

                        }
                    }
                }
            }
        }

        private void ResetToPrimaryViewer()
        {
          if (ViewerManager != null)
          {
              SwitchCurViewer(ViewerManager.CurrentViewer);
          }
        }
    }
}
