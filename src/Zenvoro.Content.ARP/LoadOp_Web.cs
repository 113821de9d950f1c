/*
 * Creates an empty named GameObject content that carries a web interaction for the configured URL.
 * Nothing is downloaded or awaited, so the operation completes on its first step.
 */
using System;
using System.Collections;
using UnityEngine;

using eldalio.Operations;

using Zenvoro.Coherent;
using Zenvoro.Content;

namespace Zenvoro.Content.ARP
{
    /// <summary>
    /// Tags this loader with the WebPage content type for ARPLoadOpFactory.
    /// </summary>
    [ARPLoadOpFactory(ContentType.WebPage)]
    public class LoadOp_Web : SimpleOperation<ILoadOp_Web>, IContentLoadOp, ILoadOp_Web
    { 
        private IContentConfig_WebPage config = null;
        private ISceneContent loadedContent = null;
        private SceneUILoadedDelegate onLoadedCB = null;

        /// <summary>
        /// URL-only form: the content is named "Unknown".
        /// </summary>
        public LoadOp_Web(string url)
            : base()
        {
            ContentConfig_WebPage cfg = new ContentConfig_WebPage();
            cfg.SetUrl(url);
            cfg.SetName("Unknown");

            Init(cfg);
        }

        public LoadOp_Web(IContentConfig config)
            : base()
        {
            Init(config);
        }

        #region IContentLoadOp
        public ContentType LoaderType
        {
            get { return ContentType.WebPage; }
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
            config = wConfig as IContentConfig_WebPage;

            curOp = LoadEnumerator();
        }

        private IEnumerator LoadEnumerator()
        {
            // validate
            if (config == null)
            {
                throw new MissingMemberException("LoadOp_Web.Config failed to load");
            }

            SceneContent_GameObject sc = new SceneContent_GameObject(new GameObject(config.Name), true);
            sc.SetName(config.Name);
            sc.SetContentLevel(config.ContentLevel);
            // The URL is held only by the interaction; the GameObject itself stays empty.
            sc.AddSceneContentInteraction(new SceneContentInteraction_Web(config.Url));
            loadedContent = sc;
            
            // The operation ends on the first MoveNext, with LoadedContent already set.
            yield break;
        }
    }
}
