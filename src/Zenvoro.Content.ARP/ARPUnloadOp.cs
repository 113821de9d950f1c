/*
 * Unloads a scene controller as a stepped operation. It subscribes to the controller's unload
 * events, starts the unload unless one is already running, and waits for the finished or failed
 * event. It then disposes the controller, destroys its GameObject and waits for
 * Resources.UnloadUnusedAssets. A failure reported by the controller is thrown only after all of
 * this cleanup has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using eldalio.Operations;

namespace Zenvoro.Content.ARP {
    public class ARPUnloadOp : SimpleOperation<IARPUnloadOp>, IARPUnloadOp {
        public ARPUnloadOp(IARPSceneController toUnload) {
            this.curOp = this.UnloadEnumerator(toUnload);
        }

        private IEnumerator UnloadEnumerator(IARPSceneController toUnload) {
            if (toUnload == null) {
                // A null controller throws on the first step, before any waiting.
                throw new ArgumentNullException("toUnload", "No controller provided to unload.");
            }
            //wait for it to complete, updating progress.
            bool unloadComplete = false;
            string errMessage = null;
            ARPSceneControllerUnloadDelegate unloadProgressCB = (cb_controller, cb_args) => {
                    this.curProgress = cb_args.Progress;
                };
            ARPSceneControllerUnloadDelegate unloadCompleteCB = (cb_controller, cb_args) => {
                    this.curProgress = 1f;
                    unloadComplete = true;
                };
            ARPSceneControllerUnloadDelegate unloadFailedCB = (cb_controller, cb_args) => {
                    this.curProgress = 1f;
                    unloadComplete = true;
                    errMessage = cb_args.Error;
                };
            // The handlers are attached before Unload is called, so events raised during that call
            // are still caught.
            toUnload.UnloadProgressEvent += unloadProgressCB;
            toUnload.UnloadFinishedEvent += unloadCompleteCB;
            toUnload.UnloadFailedEvent += unloadFailedCB;
            // If an unload is already running, this only waits for its events and does not call
            // Unload a second time.
            if (!toUnload.IsUnloading) {
                // start unload.            
                toUnload.Unload();
            }
            while (!unloadComplete) {
                yield return false;
            }
            toUnload.UnloadProgressEvent -= unloadProgressCB;
            toUnload.UnloadFinishedEvent -= unloadCompleteCB;
            toUnload.UnloadFailedEvent -= unloadFailedCB;                                    
            //destory components such as the loader if the unload supports it, along with the gameobject or component attached to it.
            var asDisposable = toUnload as IDisposable;
            if (asDisposable != null) {
                asDisposable.Dispose();
            }
            var asMB = toUnload as MonoBehaviour;
            if (asMB != null) {
                UnityEngine.Object.Destroy(asMB.gameObject);
            }
            // The asynchronous asset unload is polled until isDone.
            var resUnload = Resources.UnloadUnusedAssets();
            while (!resUnload.isDone) {
                yield return false;
            }
            if (errMessage != null) {
                throw new Exception("Failed to unload: " + errMessage);
            }
        }
    }
}
