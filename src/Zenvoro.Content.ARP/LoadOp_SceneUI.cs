/*
 * Loads a scene UI by handing the URL to the shared ARPCoherentControllerManager and waiting for
 * its SceneUILoadedEvent callback. A non-empty error string from that callback fails the load.
 * Otherwise the URL and the manager's WebBridge are wrapped in a SceneContent_SceneUI. The handler
 * is kept in a field so that Dispose can unsubscribe it if the operation is dropped mid-wait.
 */
using UnityEngine;
using System.Collections;
using System;

using eldalio.Operations;
using Zenvoro.Content.Video;

namespace Zenvoro.Content.ARP
{
    [ARPLoadOpFactory(ContentType.SceneUI)]
    public class LoadOp_SceneUI : SimpleOperation<ILoadOp_SceneUI>, IContentLoadOp, ILoadOp_SceneUI
    { 
        private IContentConfig_SceneUI config = null;
        private ISceneContent_SceneUI loadedContent = null;
        /// <summary>
        /// Non-null only while waiting for the loaded event; Dispose uses it to detach the handler.
        /// </summary>
        private SceneUILoadedDelegate onLoadedCB = null;

        /// <summary>
        /// URL-only form: named "Unknown" and loaded as exclusive.
        /// </summary>
        public LoadOp_SceneUI(string url)
            : base()
        {
            ContentConfig_SceneUI cfg = new ContentConfig_SceneUI();
            cfg.SetUrl(url);
            cfg.SetName("Unknown");
            cfg.IsExclusive = true;

            Init(cfg);
        }

        public LoadOp_SceneUI(IContentConfig config)
            : base()
        {
            Init(config);
        }

        #region IContentLoadOp
        public ContentType LoaderType
        {
            get { return ContentType.SceneUI; }
        }

        public IContentConfig Config
        {
            get { return config; }
        }

        public ISceneContent LoadedContent
        {
            get { return loadedContent; }
        }
        #endregion

        
        private void Init(IContentConfig wConfig)
        {
            config = wConfig as IContentConfig_SceneUI;

            curOp = LoadEnumerator();
        }

        private IEnumerator LoadEnumerator()
        {
            // validate
            if (config == null)
            {
                throw new MissingMemberException("LoadOp_SceneUI.Config failed to load");
            }

            // external delegation of management
            ARPCoherentControllerManager.SharedInstance.LoadARPUI(
                config.Url, config.Name, config.IsExclusive);

            // Locals captured by the callback; any SceneUILoadedEvent ends the wait, since the
            // handler does not compare URLs.
            bool loading = true;
            string err = null;
            onLoadedCB = delegate(string cb_error)
            {
                err = cb_error;
                loading = false;
            };
            ARPCoherentControllerManager.SharedInstance.SceneUILoadedEvent += onLoadedCB;

            while (loading)
            {
                yield return false;
            }

            // Detached before any error is thrown, so a failed load does not leave the handler on
            // the shared manager.
            ARPCoherentControllerManager.SharedInstance.SceneUILoadedEvent -= onLoadedCB;
            onLoadedCB = null;

            // A null or empty error string counts as success.
            if (!String.IsNullOrEmpty(err))
            {
                throw new Exception(String.Concat(
                    "Failed to load scene ui: ", config.Url, "\nError: ", err));
            }

            // all good
            SceneContent_SceneUI sc = new SceneContent_SceneUI(
                config.Url, ARPCoherentControllerManager.SharedInstance.WebBridge);
            sc.SetName(config.Name);
            sc.SetContentLevel(config.ContentLevel);
            loadedContent = sc;
        }

        /// <summary>
        /// Covers an operation disposed before the loaded event fired, when the handler would
        /// otherwise stay attached.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            if (onLoadedCB != null)
            {
                ARPCoherentControllerManager.SharedInstance.SceneUILoadedEvent -= onLoadedCB;
                onLoadedCB = null;
            }
        }
    }
}
