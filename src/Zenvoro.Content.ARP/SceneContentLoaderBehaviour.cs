/*
 * Runs at most one ARP load and one ARP unload at a time, stepping each operation's MoveNext once
 * per frame from Update and raising load or unload events keyed by the manifest's ContentName. A
 * non-null arpLoader or arpUnloader is the only record that an operation is running.
 * loadedARPController and currentManifest describe what is loaded, and nextManifestToLoad holds a
 * single request deferred until both operations are idle. A new request during a load cancels that
 * load, and a new request while an ARP is loaded starts an unload. Either way the request waits in
 * nextManifestToLoad, and Update starts it once nothing is running.
 */
using System;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
    /// <summary>
    /// Handles asynchronous contents loading logic for ARPSceneLoaderBehaviour
    /// </summary>
    public class SceneContentLoaderBehaviour : MonoBehaviour, ISceneContentLoader
    {
        #region Private vars

        /// <summary>
        /// Non-null exactly while a load is running; PumpARPLoader clears it once the operation
        /// reports IsDone, whether it succeeded or not.
        /// </summary>
        ARPLoadOp arpLoader = null;

        ARPUnloadOp arpUnloader = null;

        /// <summary>
        /// Set only when a load finishes without error or cancellation, and cleared when an unload
        /// finishes, failed or not.
        /// </summary>
        IARPSceneController loadedARPController = null;
        /// <summary>
        /// The manifest being loaded or already loaded; StartLoadingARP sets it, and it is cleared
        /// on failed or cancelled loads and on every finished unload. The pump methods use its
        /// ContentName as the event id, so it must be non-null whenever an operation is running.
        /// </summary>
        IContentManifest currentManifest = null;
        /// <summary>
        /// Holds at most one deferred request; a newer request overwrites it rather than queueing.
        /// </summary>
        IContentManifest nextManifestToLoad = null;

        #endregion

        #region Events

        public event ARPLoadStartedDelegate ARPLoadStartedEvent;
        public event ARPLoadProgressDelegate ARPLoadProgressEvent;
        public event ARPLoadedDelegate ARPLoadedEvent;
        public event ARPLoadFailedDelegate ARPLoadFailedEvent;

        public event ARPUnloadStartedDelegate ARPUnloadStartedEvent;
        public event ARPUnloadProgressDelegate ARPUnloadProgressEvent;
        public event ARPUnloadedDelegate ARPUnloadedEvent;
        public event ARPUnloadFailedDelegate ARPUnloadFailedEvent;

        #endregion

        #region ISceneContentLoader Members

        public IARPSceneController LoadedController
        {
            get
            {
                return loadedARPController;
            }
        }

        public IARPScenePlayer LoadedPlayer
        {
            get
            {
                return loadedARPController != null ? loadedARPController.Player : null;
            }
        }

        public IContentManifest CurrentManifest
        {
            get
            {
                return currentManifest;
            }
        }

        public bool IsLoading
        {
            get
            {
                return arpLoader != null;
            }
        }

        public bool IsUnloading
        {
            get
            {
                return arpUnloader != null;
            }
        }

        /// <summary>
        /// Reports 1 once a controller is loaded and no load is running, even while that controller
        /// is being unloaded; reports 0 when nothing is loaded.
        /// </summary>
        public float LoadProgress
        {
            get
            {
                if (arpLoader != null)
                    return arpLoader.Progress;
                if (loadedARPController != null)
                    return 1f;

                return 0f;
            }
        }

        public float UnloadProgress
        {
            get
            {
                if (arpUnloader != null)
                    return arpUnloader.Progress;

                return 0f;
            }
        }

        /// <summary>
        /// Returns false for null, for the manifest already pending, or for the current manifest
        /// when nothing is pending; otherwise it returns true. Because the pending checks come
        /// first, any request made while one is pending just replaces it, even a request for the
        /// currently loaded manifest. Example: while A loads, a request for B cancels A and makes B
        /// pending; a request for C then replaces B; when A's cancelled load finishes, Update
        /// starts C.
        /// </summary>
        public bool StartLoadingARPContentsRequest(IContentManifest manifest)
        {
            if (manifest == null)
            {
                return false;
            }

            if (nextManifestToLoad == manifest)
            {
                //Duplicate load request for the pending manifest
                //Do not do anything
                return false;
            }

            if (nextManifestToLoad != null)
            {
                //Just replace existing pending load
                nextManifestToLoad = manifest;
                return true;
            }

            if (currentManifest == manifest)
            {
                //This is a duplicate load request
                return false;
            }

            if (arpLoader != null)
            {
                //There's an ongoing load request

                //Cancel the current load so that new load request can start
                arpLoader.CancelLoad();
                //And postpone loading the new requested ARP
                nextManifestToLoad = manifest;
            }
            else if (loadedARPController != null)
            {
                //There's an existing active ARP, need to unload it first
                if (arpUnloader == null)
                {
                    //Begin unload if not already in the middle of the unloading
                    StartUnloadingCurrentARP();
                }

                //And postpone loading the new requested ARP
                nextManifestToLoad = manifest;
            }
            else
            {
                StartLoadingARP(manifest);
            }

            return true;
        }

        /// <summary>
        /// Returns false when nothing is loaded, which includes an ARP that is still loading, or
        /// when an unload is already running.
        /// </summary>
        public bool StartUnloadingARPContentsRequest()
        {
            if (loadedARPController == null)
            {
                return false;
            }
            if (arpUnloader != null)
            {
                //There's an existing unload process, ignore this request
                return false;
            }

            StartUnloadingCurrentARP();
            return true;
        }

        #endregion

        /// <summary>
        /// Both pumps run before the pending check, so a pending load starts in the same frame that
        /// the blocking load or unload finishes.
        /// </summary>
        void Update()
        {
            if (arpLoader != null)
            {
                PumpARPLoader();
            }

            if (arpUnloader != null)
            {
                PumpARPUnloader();
            }

            if (ShouldStartLoadingNextARP())
            {
                StartLoadingARP(nextManifestToLoad);
                nextManifestToLoad = null;
            }
        }

        /// <summary>
        /// Advances the load one step per call and raises a progress event if it is still running.
        /// When it reaches IsDone, it either publishes the controller and raises the loaded event,
        /// or clears currentManifest and raises the failed event with the cancelled flag and error.
        /// </summary>
        void PumpARPLoader()
        {
            if (!arpLoader.IsDone)
            {
                //Keep pumping ARP loader if the loader hasn't finished yet
                arpLoader.MoveNext();

                //Begin load and monitor load progress
                if (arpLoader.IsDone)
                {
                    //Finished
                    if (string.IsNullOrEmpty(arpLoader.Error) && !arpLoader.Cancelled)
                    {
                        //Loaded and ARP is alive
                        Debug.Log("SceneContentLoaderBehaviour.PumpARPLoader: Finished: " + currentManifest.ContentName);
                        loadedARPController = arpLoader.Controller;
                        //Raise event to notify finished
                        RaiseARPLoadedEvent(currentManifest.ContentName, loadedARPController);
                    }
                    else
                    {
                        //Failed to load or was cancelled
                        if (!arpLoader.Cancelled)
                        {
                            Debug.LogError("SceneContentLoaderBehaviour.PumpARPLoader: Finished: Failed: " + currentManifest.ContentName + "\n" + arpLoader.Error);
                        }
                        else
                        {
                            Debug.LogWarning("SceneContentLoaderBehaviour.PumpARPLoader: Finished: Cancelled: " + currentManifest.ContentName);
                        }

                        // currentManifest is cleared before the event is raised, so the name is
                        // taken from this saved copy.
                        IContentManifest man = currentManifest;
                        currentManifest = null;
                        RaiseARPLoadFailedEvent(man.ContentName, arpLoader.Cancelled, arpLoader.Error);
                    }
                    // Cleared only after the event handlers have run, so IsLoading is still true
                    // inside them.
                    arpLoader = null;
                }
                else
                {
                    //Progress update
                    RaiseARPLoadProgressEvent(currentManifest.ContentName, arpLoader.Progress);
                }
            }
        }

        void PumpARPUnloader()
        {
            if (!arpUnloader.IsDone)
            {
                //Keep pumping ARP unloader if the unloader hasn't finished yet
                arpUnloader.MoveNext();

                //Begin unload and monitor unload progress
                if (arpUnloader.IsDone)
                {
                    //Finished
                    if (string.IsNullOrEmpty(arpUnloader.Error))
                    {
                        //Unloaded without error
                        Debug.Log("SceneContentLoaderBehaviour.PumpARPUnloader: Finished: " + currentManifest.ContentName);
                        // The name is copied before currentManifest is cleared because it becomes
                        // the unloaded event's id.
                        string cid = currentManifest.ContentName;
                        loadedARPController = null;
                        currentManifest = null;
                        
                        //Raise event to notify finished
                        RaiseARPUnloadedEvent(cid);
                    }
                    else
                    {
                        //Failed to unload: the unloader has still unloaded and destroyed the controller
                        Debug.LogError("SceneContentLoaderBehaviour.PumpARPUnloader: Finished: Failed" + currentManifest.ContentName + "\n" + arpUnloader.Error);
                        string cid = currentManifest.ContentName;
                        loadedARPController = null;
                        currentManifest = null;
                        RaiseARPUnloadFailedEvent(cid, arpUnloader.Error);
                    }
                    arpUnloader = null;
                }
                else
                {
                    //Progress update
                    RaiseARPUnloadProgressEvent(currentManifest.ContentName, arpUnloader.Progress);
                }
            }
        }

        /// <summary>
        /// Sets currentManifest before raising the started event and pumps once immediately, so the
        /// first step, and possibly completion, happen in the calling frame; a null manifest starts
        /// nothing.
        /// </summary>
        void StartLoadingARP(IContentManifest manToLoad)
        {
            if (manToLoad != null)
            {
                arpLoader = new ARPLoadOp(manToLoad);
                currentManifest = manToLoad;
                RaiseARPLoadStartedEvent(manToLoad.ContentName);
                PumpARPLoader();
            }
        }

        /// <summary>
        /// Called only when loadedARPController is set, which means currentManifest is set too;
        /// like loading, the first step runs immediately.
        /// </summary>
        void StartUnloadingCurrentARP()
        {
            arpUnloader = new ARPUnloadOp(loadedARPController);

            RaiseARPUnloadStartedEvent(currentManifest.ContentName);

            PumpARPUnloader();
        }

        bool ShouldStartLoadingNextARP()
        {
            if (nextManifestToLoad == null)
            {
                return false;
            }

            if (arpUnloader != null)
            {
                //We're still unloading contents, wait until unload is complete
                return false;
            }
            if (arpLoader != null)
            {
                //We're still loading the ARP
                return false;
            }
            //Next ARP to load is available and there's no other load/unload operation
            //We are ready to load the next ARP
            return true;
        }

        #region Event Raising Methods

        /// <summary>
        /// Each raise method checks for subscribers first, because invoking an event field with
        /// none attached throws NullReferenceException. Handlers run synchronously inside the pump,
        /// before its operation field is reset.
        /// </summary>
        void RaiseARPLoadStartedEvent(string id)
        {
            if (ARPLoadStartedEvent != null)
            {
                ARPLoadStartedEvent(id);
            }
        }

        void RaiseARPLoadProgressEvent(string id, float progress)
        {
            if (ARPLoadProgressEvent != null)
            {
                ARPLoadProgressEvent(id, progress);
            }
        }

        void RaiseARPLoadedEvent(string id, IARPSceneController loadedController)
        {
            if (ARPLoadedEvent != null)
            {
                ARPLoadedEvent(id, loadedController);
            }
        }

        void RaiseARPLoadFailedEvent(string id, bool cancelled, string error)
        {
            if (ARPLoadFailedEvent != null)
            {
                ARPLoadFailedEvent(id, cancelled, error);
            }
        }

        void RaiseARPUnloadStartedEvent(string id)
        {
            if (ARPUnloadStartedEvent != null)
            {
                ARPUnloadStartedEvent(id);
            }
        }

        void RaiseARPUnloadProgressEvent(string id, float progress)
        {
            if (ARPUnloadProgressEvent != null)
            {
                ARPUnloadProgressEvent(id, progress);
            }
        }

        void RaiseARPUnloadedEvent(string id)
        {
            if (ARPUnloadedEvent != null)
            {
                ARPUnloadedEvent(id);
            }
        }

        void RaiseARPUnloadFailedEvent(string id, string error)
        {
            if (ARPUnloadFailedEvent != null)
            {
                ARPUnloadFailedEvent(id, error);
            }
        }

        #endregion
    }
}
