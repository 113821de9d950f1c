/*
 * Shows the channel UI for a configured URL and records it as scene content. The constructors
 * route through Init, which keeps the config as a channel UI config and stores a lazy enumerator
 * in curOp. On its single step, the enumerator asks the shared ARPCoherentControllerManager to
 * load the URL. It then wraps that URL in a SceneContent_ChannelUI that carries the config's
 * content level.
 */
using UnityEngine;
using System.Collections;
using System;
using eldalio.Operations;

namespace Zenvoro.Content.ARP
{
    /// <summary>
    /// Handles loading a channel UI representation
    /// </summary>
    [ARPLoadOpFactory(ContentType.ChannelUI)]
    public class LoadOp_ChannelUI : SimpleOperation<ILoadOp_ChannelUI>, ILoadOp_ChannelUI
    {
        // Members
        private IContentConfig_ChannelUI config = null;
        private ISceneContent_ChannelUI loadedContent = null;

        // Interface
        public LoadOp_ChannelUI (string url)
        {
            var wConfig = new ContentConfig_ChannelUI ();
            wConfig.SetUrl(url);
            wConfig.SetName("Unknown");

            Init(wConfig);
        }

        public LoadOp_ChannelUI (IContentConfig config)
        {
            Init(config);
        }

        #region IContentLoadOp Interface
        public ContentType LoaderType { get { return ContentType.ChannelUI; } }
        public IContentConfig Config { get { return config; } }
        public ISceneContent LoadedContent { get { return loadedContent; } }
        #endregion

        // Private
        private void Init (IContentConfig wConfig)
        {
            // A config of another kind casts to null here and makes the first step throw.
            config = wConfig as IContentConfig_ChannelUI;
            curOp = LoadEnumerator(wConfig.Url);
        }

        private IEnumerator LoadEnumerator (string url)
        {
            // The method is an iterator, so this check runs on the first step, not at
            // construction.
            if (config == null)
            {
                throw new System.MissingMemberException("LoadOp_ChannelUI.Provided config was null.");
            }

            // Tell the channel UI to show itself
            ARPCoherentControllerManager.SharedInstance.LoadChannelUI(config.Url);

            // Create a scene content representation of this element
            SceneContent_ChannelUI sc = new SceneContent_ChannelUI(config.Url);
            sc.SetContentLevel(config.ContentLevel);

            // We are done
            loadedContent = sc;
            // The operation completes in one step; loadedContent is set before the enumerator
            // ends.
            yield break;
        }
    }
}
