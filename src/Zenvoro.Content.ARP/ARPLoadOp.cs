/*
 * Builds a scene controller from a content manifest as a stepped operation, and loads its content
 * configs one at a time. Each config is added to a controller made by ARPScenePlayer.Create and is
 * then loaded, unless its instructions turn off auto-load. The wait relies on the controller's
 * progress, finished and failed events, and yields until one of them ends the load. On an error or
 * a cancel, the controller is unloaded with ARPUnloadOp and Controller stays null. Otherwise
 * Controller holds the loaded controller. CancelLoad only sets a flag, which is checked before
 * each config and after the loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using eldalio.Operations;

namespace Zenvoro.Content.ARP {
    public class ARPLoadOp : SimpleOperation<IARPLoadOp>, IARPLoadOp {
        /// <summary>
        /// This flag is read only between configs, so a config already loading runs to completion
        /// before the cancel takes effect.
        /// </summary>
        private bool shouldCancel;
        public ARPLoadOp(IContentManifest manifestToLoad) {
            this.ContentManifest = manifestToLoad;
            this.Controller = null;                        
            this.Cancelled = false;
            this.shouldCancel = false;
            this.curOp = this.LoadEnumerator();
        }

        public IContentManifest ContentManifest {
            get;
            private set;
        }

        public IARPSceneController Controller {
            get;
            private set;
        }

        public bool Cancelling {
            // True only while a cancel has been requested and the operation has not yet finished.
            get { return this.shouldCancel && !this.IsDone; }
        }

        public bool Cancelled {
            get;
            private set;
        }

        public void CancelLoad() {
            // Requests made after the operation is done are ignored, so a finished load can never
            // become Cancelled.
            if (!this.IsDone) {
                this.shouldCancel = true;
            }
        }

        private IEnumerator LoadEnumerator() {
            if (this.ContentManifest == null) {
                throw new System.Exception("No manifest provided");
            }
            var loadOps = new List<IContentLoadOp>();
            // Every config must have a loader from ARPLoadOpFactory. A missing loader throws
            // before any controller is created.
            foreach (var config in this.ContentManifest.GetAllContentConfigs()) {
                var newOp = ARPLoadOpFactory.LoaderForMap(config, null);
                if (newOp == null) {
                    throw new System.Exception("Failed to get a loader for: " + config.Url + " of type: " + config.Type);
                }
                loadOps.Add(newOp);
            }
            if (loadOps.Count == 0) {
                //this could happen if the number of map objects is zero.
                throw new System.Exception("Nothing found to load.");
            }
            var configs = this.ContentManifest.GetAllContentConfigs();
            if (configs.Length == 0) {
                throw new System.Exception("Nothing found to load.");
            }
            // The controller is created only after validation passes. On failure or cancel it is
            // unloaded, not handed out.
            var tmpController = ARPScenePlayer.Create(this.ContentManifest.ContentName);                        
            string errMessage = null;
            for (int i = 0; i < configs.Length; ++i) {
                if (this.shouldCancel) {
                    break;
                }
                var curConfig = configs[i];
                //add content, do not prepare.
                if (!tmpController.AddConfig(curConfig, false)) {
                    errMessage = "Failed to add content: '" + curConfig.Name + "' " + curConfig;
                    break;
                }
                //prepare, or stop, don't load.
                var curInstructions = curConfig.Instructions;
                // Only an explicit AutoLoad of false skips loading. Null instructions or a null
                // AutoLoad mean the config is loaded.
                if (curInstructions != null && curInstructions.AutoLoad != null && curInstructions.AutoLoad.Value == false) {                    
                    continue;
                }
                float curLoadProgress = 0f;
                bool curLoadComplete = false;                
                // Progress events are filtered by this config. The finished and failed handlers
                // below are not filtered, so any such event from the controller ends this wait.
                ARPSceneControllerContentLoadDelegate loadProgressCB = (cb_controller, cb_args) =>
                {                    
                    if (cb_args.Config == curConfig) {                        
                        curLoadProgress = cb_args.Progress;
                    }
                };
                ARPSceneControllerContentLoadDelegate loadCompleteCB = (cb_controller, cb_args) =>
                {                                        
                    curLoadProgress = 1f;
                    curLoadComplete = true;
                };
                ARPSceneControllerContentLoadDelegate loadFailedCB = (cb_controller, cb_args) =>
                {                                        
                    curLoadProgress = 1f;
                    curLoadComplete = true;
                    errMessage = cb_args.Error;
                };
                tmpController.SceneContentLoadProgressEvent += loadProgressCB;
                tmpController.SceneContentLoadFinishedEvent += loadCompleteCB;
                tmpController.SceneContentLoadFailedEvent += loadFailedCB;
                // If loading cannot start, completion is set here so the wait loop below is
                // skipped and the error ends the load loop.
                if (!tmpController.StartLoadingContent(curConfig)) {
                    curLoadComplete = true;
                    errMessage = "Failed to start loading content: '" + curConfig.Name + "' " + curConfig;
                }
                // Yields false on each step and mirrors the current config's progress into the
                // operation.
                while (!curLoadComplete) {
                    this.curProgress = curLoadProgress;
                    yield return false;
                }
                // The handlers are removed before the next config, so these closures cannot set
                // the next config's flags.
                tmpController.SceneContentLoadProgressEvent -= loadProgressCB;
                tmpController.SceneContentLoadFinishedEvent -= loadCompleteCB;
                tmpController.SceneContentLoadFailedEvent -= loadFailedCB;
                if (!string.IsNullOrEmpty(errMessage)) {
                    //cancel all, something went wrong.
                    break;
                }
            }
            if (errMessage != null || this.shouldCancel) {
                //finalize the error message, should cancel, the loading has failed.                                
                var unloadOp = this.UnloadEnumerator(tmpController, errMessage);
                while (unloadOp.MoveNext()) {
                    yield return false;
                }
                // This line is reached only on a cancel with no error and a successful unload,
                // because UnloadEnumerator throws in every other case.
                this.Cancelled = this.shouldCancel;
                tmpController = null;
            }
            // Null after a failure or cancel, and the loaded controller otherwise.
            this.Controller = tmpController;
        }

        private IEnumerator UnloadEnumerator(IARPSceneController toUnload, string errMessage) {
            // The unload operation is stepped directly through MoveNext inside this enumerator.
            var unloader = new ARPUnloadOp(toUnload);
            while (unloader.MoveNext()) {
                yield return false;
            }
            //need to finalize here, since otherwise the error available for this op will be the unload error which might not make sense.
            if (errMessage != null) {
                if (unloader.Exception != null) {
                    throw new System.Exception("Failed to unload created controller after load failed:\nUnload Error: " + unloader.Error + "\n---===---===---\nLoad Error: " + errMessage + "\n---===---===---\n");
                }
                throw new System.Exception(errMessage);
            }
            // With no load error this is a cancel, so only an unload failure is thrown, with the
            // unload exception as its inner exception.
            if (unloader.Exception != null) {
                throw new System.Exception("Failed to unload created controller after cancel", unloader.Exception);
            }
        }
    }
}
