/*
 * Builds a scene audio object from an audio content config. Both constructors go through Init,
 * which keeps the config and stores a lazy load enumerator in curOp. On its first and only step,
 * that enumerator instantiates the SceneAudio prefab from Resources and copies the config's
 * playback settings onto its SceneAudioBehaviour. It then wraps the object as scene content with
 * an audio interaction.
 */
using UnityEngine;
using System.Collections;
using System;
using eldalio.Operations;

namespace Zenvoro.Content.ARP
{
    /// <summary>
    /// Handles loading an audio source
    /// </summary>
    [ARPLoadOpFactory(ContentType.Audio)]
    public class LoadOp_Audio : SimpleOperation<ILoadOp_Audio>, ILoadOp_Audio
    {
        // Members
        private IContentConfig_Audio config = null;
        /// <summary>
        /// Stays null until the enumerator has run; it is set together with audioBhvr at the end of
        /// the load.
        /// </summary>
        private ISceneContent loadedContent = null;
        private SceneAudioBehaviour audioBhvr = null;

        // Interface
        public LoadOp_Audio (string url)
        {
            // A bare URL becomes a fresh audio config named "Unknown" with that URL.
            var wConfig = new ContentConfig_Audio ();
            wConfig.SetUrl(url);
            wConfig.SetName("Unknown");

            Init(wConfig);
        }

        public LoadOp_Audio (IContentConfig config)
        {
            Init(config);
        }

        #region IContentLoadOp Interface
        public ContentType LoaderType { get { return ContentType.Audio; } }
        public IContentConfig Config { get { return config; } }
        public ISceneContent LoadedContent { get { return loadedContent; } }
        #endregion

        #region ILoadOp_Audio Interface
        public SceneAudioBehaviour AudioBhvr { get { return audioBhvr; } }
        #endregion

        // Private
        private void Init (IContentConfig wConfig)
        {
            // A config of another kind casts to null here, and the enumerator then throws on its
            // first step instead of during construction.
            config = wConfig as IContentConfig_Audio;
            curOp = LoadEnumerator(wConfig.Url);
        }

        private IEnumerator LoadEnumerator (string url)
        {
            // Because this method is an iterator, the check runs only when the operation is first
            // stepped, not when it is constructed.
            if (config == null)
            {
                throw new System.MissingMemberException("LoadOp_Audio.Provided config was null.");
            }

            GameObject toInstantiate = Resources.Load("SceneAudio", typeof(GameObject)) as GameObject;
            if (toInstantiate == null)
            {
                throw new System.MissingMemberException("LoadOp_Audio.Could not find SceneAudio prefab, please ensure it exists in a Resources folder.");
            }

            GameObject audioObject = GameObject.Instantiate(toInstantiate) as GameObject;
            audioObject.name = config.Name;
            SceneAudioBehaviour sa = audioObject.GetComponent<SceneAudioBehaviour>();
            sa.url = config.Url;
            sa.threeD = config.ThreeDSound;
            sa.minDistance = config.MinDistance;
            sa.maxDistance = config.MaxDistance;
            sa.autoPlay = config.AutoPlay;
            sa.loop = config.Loop;
            sa.volume = config.Volume;

            SceneContent_GameObject sc = new SceneContent_GameObject(audioObject, true);
            sc.SetName(config.Name);
            sc.SetContentLevel(config.ContentLevel);
            sc.AddSceneContentInteraction(new SceneContentInteraction_Audio(sa));

            audioBhvr = sa;
            loadedContent = sc;

            // The whole load finishes in one step, and both result fields are set before the
            // enumerator ends.
            yield break;
        }
    }
}
