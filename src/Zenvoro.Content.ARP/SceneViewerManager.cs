/*
 * Runs each viewer change as a hand-stepped IEnumerator rather than as a Unity coroutine. A switch
 * or reload goes into the single switchOp slot, while destroys and independent loads go into the
 * viewerOps list, and Update advances each of them once per frame. Every op takes its first step
 * at once when it is started, so an op that finishes without waiting never enters a slot. A set
 * switchOp is what blocks further switches, and pendingViewer holds the viewer a switch is still
 * loading, so that ResetViewers can tear it down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using eldalio.Modules;

namespace Zenvoro.Content.ARP
{
    /// <summary>
    /// Keeps the current scene viewer and switches it for the viewer a view config asks for: the new viewer is
    /// made by the SceneViewerFactory, initialised and loaded, then replaces the current one, which is unloaded
    /// and destroyed. A viewer that fails is destroyed and the current one stays. Independent viewers (e.g. a pano's)
    /// run beside the current one.
    /// </summary>
    public class SceneViewerManager : MonoBehaviour, ISceneViewerManager
    {
        public event SceneViewerCreated ViewerCreatedEvent;
        public event SceneViewerWillDestroy ViewerWillDestroyEvent;
        public event SceneViewerDestroyed ViewerDestroyedEvent;
        public event SceneViewerSwitched ViewerSwitchedEvent;
        public event SceneViewerSwitchFailed ViewerSwitchFailedEvent;

        /// <summary>
        /// The viewer whose last switch completed. It changes only after a new viewer has loaded
        /// without failure, or when UnloadCurrentViewer clears it.
        /// </summary>
        private SceneViewer currentViewer;
        /// <summary>
        /// Set only while SwitchToViewer is initialising and loading a new viewer, and cleared
        /// before that viewer either becomes current or is destroyed.
        /// </summary>
        private SceneViewer pendingViewer;
        /// <summary>
        /// The one switch or reload under way. IsSwitchingViewer reads it, and SwitchAndLoadViewer
        /// and UnloadCurrentViewer refuse to act while it is set.
        /// </summary>
        private IEnumerator switchOp;
        private readonly List<SceneViewer> independentViewers = new List<SceneViewer>();
        /// <summary>
        /// Destroy and independent-load ops, each stepped by Update until its MoveNext returns
        /// false. Several can run at once, and alongside switchOp.
        /// </summary>
        private readonly List<IEnumerator> viewerOps = new List<IEnumerator>();

        #region ISceneViewerManagerStatus implementation

        public ISceneViewer CurrentViewer
        {
            get { return currentViewer; }
        }

        public bool IsSwitchingViewer
        {
            get { return switchOp != null; }
        }

        #endregion

        #region ISceneViewerManager implementation

        /// <summary>
        /// Starts switching to a viewer for the config; the current viewer is reloaded with the config instead when
        /// the config allows reuse and the viewer can handle it. Returns false when no switch could start.
        /// </summary>
        public bool SwitchAndLoadViewer(IViewConfig forConfig)
        {
            // A second switch is refused while one is stepping, not queued. ResetViewers is the
            // path that abandons a running switch.
            if (forConfig == null || IsSwitchingViewer)
            {
                return false;
            }

            // Reuse needs all three conditions; otherwise a fresh viewer is made by the factory
            // even when the current one has the same view type.
            if (currentViewer != null && forConfig.CanReuseViewer && currentViewer.CanHandleConfig(forConfig))
            {
                return StartSwitchOp(ReloadViewer(currentViewer, forConfig));
            }

            SceneViewer viewer = CreateViewer(forConfig, false);
            if (viewer == null)
            {
                return false;
            }
            // True means only that the switch started. A later init or load failure is reported
            // solely through ViewerSwitchFailedEvent.
            return StartSwitchOp(SwitchToViewer(viewer));
        }

        public bool UnloadCurrentViewer()
        {
            if (currentViewer == null || IsSwitchingViewer)
            {
                return false;
            }

            // The slot is cleared and listeners are told before teardown, so CurrentViewer is
            // already null while the destroy op is still deactivating the old viewer.
            SceneViewer previous = currentViewer;
            currentViewer = null;
            RaiseViewerSwitchedEvent(null, true);
            StartViewerOp(DestroyViewer(previous, false));
            return true;
        }

        public ISceneViewer CreateIndependentViewer(IViewConfig forConfig)
        {
            SceneViewer viewer = CreateViewer(forConfig, true);
            if (viewer == null)
            {
                return null;
            }

            // The viewer is listed before its load finishes, so UnloadIndependentViewer accepts it
            // even while it is still loading.
            independentViewers.Add(viewer);
            StartViewerOp(LoadIndependentViewer(viewer));
            // Returned at once, before it is initialised or loaded. A load failure is only logged,
            // with no event raised.
            return viewer;
        }

        public bool UnloadIndependentViewer(ISceneViewer viewer)
        {
            SceneViewer sceneViewer = viewer as SceneViewer;
            // Remove fails for a viewer this manager never listed or has already unloaded, so no
            // viewer gets a second destroy op from here.
            if (sceneViewer == null || !independentViewers.Remove(sceneViewer))
            {
                return false;
            }

            StartViewerOp(DestroyViewer(sceneViewer, true));
            return true;
        }

        public bool UnloadAllIndependentViewers()
        {
            bool unloaded = false;
            // A copy is walked because UnloadIndependentViewer removes each viewer from the list.
            foreach (SceneViewer viewer in independentViewers.ToArray())
            {
                // Stays true once any viewer was unloaded; an empty list gives false.
                unloaded |= UnloadIndependentViewer(viewer);
            }
            return unloaded;
        }

        #endregion

        /// <summary>
        /// Drops any switch under way and replaces the current viewer with a new one for the config.
        /// </summary>
        public bool ResetViewers(IViewConfig toConfig)
        {
            if (switchOp != null)
            {
                // Once switchOp is dropped, Update never steps the abandoned switch again. Its
                // pending viewer is therefore neither made current nor destroyed by it, so the
                // destroy is started here instead. An abandoned reload has no pending viewer and
                // leaves the current one in place.
                switchOp = null;
                if (pendingViewer != null)
                {
                    StartViewerOp(DestroyViewer(pendingViewer, false));
                    pendingViewer = null;
                }
            }

            // Unlike SwitchAndLoadViewer there is no reuse path, and the old current viewer is
            // destroyed by SwitchToViewer only after the new one has loaded.
            SceneViewer viewer = CreateViewer(toConfig, false);
            if (viewer == null)
            {
                return false;
            }
            return StartSwitchOp(SwitchToViewer(viewer));
        }

        private void Update()
        {
            // The switch is stepped before the other ops in each frame.
            if (switchOp != null && !switchOp.MoveNext())
            {
                switchOp = null;
            }

            // Walking a copy lets finished ops be removed from the list inside the loop.
            foreach (IEnumerator op in viewerOps.ToArray())
            {
                if (!op.MoveNext())
                {
                    viewerOps.Remove(op);
                }
            }
        }

        private bool StartSwitchOp(IEnumerator op)
        {
            switchOp = op;
            // The first step runs inside the caller. If the op already finishes there, the slot is
            // cleared and IsSwitchingViewer stays false. The method returns true either way.
            if (!switchOp.MoveNext())
            {
                switchOp = null;
            }
            return true;
        }

        private void StartViewerOp(IEnumerator op)
        {
            // As with switches, an op that is done after its first step is never listed.
            if (op.MoveNext())
            {
                viewerOps.Add(op);
            }
        }

        private SceneViewer CreateViewer(IViewConfig forConfig, bool independent)
        {
            SceneViewer viewer = SceneViewerFactory.ViewerForMap(forConfig);
            if (viewer == null)
            {
                Debug.LogWarning("SceneViewerManager: no viewer for view type: " + (forConfig == null ? "<none>" : forConfig.Type.ToString()));
                return null;
            }

            viewer.transform.parent = transform;
            RaiseViewerCreatedEvent(viewer, independent);
            return viewer;
        }

        private IEnumerator SwitchToViewer(SceneViewer viewer)
        {
            // Set before the first yield, so that ResetViewers called in a later frame can find
            // and destroy a viewer that is still loading.
            pendingViewer = viewer;

            ViewerException failure = null;
            // An IEnumerator can't return a value, so the failure comes back through this
            // callback, which InitAndLoad calls in its last step.
            IEnumerator load = InitAndLoad(viewer, ex => { failure = ex; });
            while (load.MoveNext())
            {
                // The yielded value is never read; Update only looks at MoveNext's result.
                yield return false;
            }

            pendingViewer = null;
            if (failure != null)
            {
                RaiseViewerSwitchFailedEvent(viewer, failure.ErrorCode, failure.Message);

                // The failed viewer is torn down inside this op, so the switch stays under way,
                // blocking new switches, until the viewer is gone.
                IEnumerator destroyFailed = DestroyViewer(viewer, false);
                while (destroyFailed.MoveNext())
                {
                    yield return false;
                }
                yield break;
            }

            // The new viewer becomes current, and Switched is raised, before the old one is
            // deactivated, so for a time both viewers exist.
            SceneViewer previous = currentViewer;
            currentViewer = viewer;
            RaiseViewerSwitchedEvent(viewer, true);

            if (previous != null)
            {
                // Destroyed inline as well, so IsSwitchingViewer stays true until the previous
                // viewer is gone.
                IEnumerator destroyPrevious = DestroyViewer(previous, false);
                while (destroyPrevious.MoveNext())
                {
                    yield return false;
                }
            }
        }

        private IEnumerator ReloadViewer(SceneViewer viewer, IViewConfig forConfig)
        {
            // Only the content is unloaded; the module stays initialised, so InitAndLoad below
            // skips activation and just loads for the new config.
            viewer.UnloadContent();
            while (viewer.IsUnloadingContent)
            {
                yield return false;
            }

            viewer.SetViewConfig(forConfig);
            ViewerException failure = null;
            IEnumerator load = InitAndLoad(viewer, ex => { failure = ex; });
            while (load.MoveNext())
            {
                yield return false;
            }

            // The viewer stays current after a failed reload; it is not destroyed.
            if (failure != null)
            {
                RaiseViewerSwitchFailedEvent(viewer, failure.ErrorCode, failure.Message);
                yield break;
            }

            // newViewer false tells listeners that the same viewer was reloaded rather than
            // replaced.
            RaiseViewerSwitchedEvent(viewer, false);
        }

        private IEnumerator LoadIndependentViewer(SceneViewer viewer)
        {
            ViewerException failure = null;
            IEnumerator load = InitAndLoad(viewer, ex => { failure = ex; });
            while (load.MoveNext())
            {
                yield return false;
            }

            if (failure != null)
            {
                // The viewer is kept in independentViewers after a failure until it is unloaded.
                Debug.LogWarning("SceneViewerManager: independent viewer failed: " + failure.Message);
            }
        }

        /// <summary>
        /// Initialises the viewer (if it isn't yet) and loads its content; hands on the exception it failed with, if any,
        /// as a ViewerException (an unknown init or load error when the viewer threw another).
        /// </summary>
        private IEnumerator InitAndLoad(SceneViewer viewer, Action<ViewerException> onFailure)
        {
            Exception failure = null;
            // One handler serves both init and load failures; a later failure overwrites an
            // earlier one.
            ILoaderModuleErrorDelegate onFailed = (module, ex) => { failure = ex; };
            viewer.ModuleInitFailedEvent += onFailed;
            viewer.ModuleContentLoadFailedEvent += onFailed;

            // An already initialised viewer, as on the reload path, goes straight to loading.
            if (!viewer.IsInitialised)
            {
                viewer.ActivateModule();
                while (viewer.IsInitialising)
                {
                    yield return false;
                }
            }

            // Loading is skipped once init has failed.
            if (failure == null)
            {
                viewer.LoadContent();
                while (viewer.IsLoadingContent)
                {
                    yield return false;
                }
            }

            // The handlers are removed before the result is reported, so the viewer, which may be
            // reused, keeps no reference to this op's closure.
            viewer.ModuleInitFailedEvent -= onFailed;
            viewer.ModuleContentLoadFailedEvent -= onFailed;

            // A load that ends without a failure event but without ContentLoaded still counts as a
            // failure.
            if (failure == null && !viewer.ContentLoaded)
            {
                failure = new ViewerException("Viewer didn't load: " + viewer.name, ViewerErrorCode.Load_UnknownError);
            }
            if (failure != null)
            {
                // A ViewerException is passed on unchanged. Any other exception is wrapped with
                // its original passed along: Init_UnknownError if the viewer never became
                // initialised (for example, it threw during ActivateModule), otherwise
                // Load_UnknownError.
                onFailure(failure as ViewerException ?? new ViewerException(failure.Message,
                    viewer.IsInitialised ? ViewerErrorCode.Load_UnknownError : ViewerErrorCode.Init_UnknownError, failure));
            }
        }

        private IEnumerator DestroyViewer(SceneViewer viewer, bool independent)
        {
            // A viewer whose module is inactive goes straight to the events and Destroy.
            if (viewer.ModuleIsActive)
            {
                viewer.DeactivateModule();
                // viewer != null uses Unity's overloaded null check. It turns false once the
                // object has been destroyed elsewhere, which ends the wait.
                while (viewer != null && viewer.IsUninitialising)
                {
                    yield return false;
                }
            }

            // Unity's Destroy takes effect at the end of the frame, so ViewerDestroyedEvent fires
            // while the object still exists.
            RaiseViewerWillDestroyEvent(viewer, independent);
            if (viewer != null)
            {
                Destroy(viewer.gameObject);
            }
            RaiseViewerDestroyedEvent(viewer, independent);
        }

        #region Events

        /// <summary>
        /// Each raiser skips the call when no handler is subscribed.
        /// </summary>
        private void RaiseViewerCreatedEvent(ISceneViewer viewer, bool independent)
        {
            if (ViewerCreatedEvent != null)
            {
                ViewerCreatedEvent(viewer, independent);
            }
        }

        private void RaiseViewerWillDestroyEvent(ISceneViewer viewer, bool independent)
        {
            if (ViewerWillDestroyEvent != null)
            {
                ViewerWillDestroyEvent(viewer, independent);
            }
        }

        private void RaiseViewerDestroyedEvent(ISceneViewer viewer, bool independent)
        {
            if (ViewerDestroyedEvent != null)
            {
                ViewerDestroyedEvent(viewer, independent);
            }
        }

        private void RaiseViewerSwitchedEvent(ISceneViewer viewer, bool newViewer)
        {
            if (ViewerSwitchedEvent != null)
            {
                ViewerSwitchedEvent(viewer, newViewer);
            }
        }

        private void RaiseViewerSwitchFailedEvent(ISceneViewer viewer, ViewerErrorCode error, string msg)
        {
            if (ViewerSwitchFailedEvent != null)
            {
                ViewerSwitchFailedEvent(viewer, error, msg);
            }
        }

        #endregion
    }
}
