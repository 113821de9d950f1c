/*
 * Loads a video into a VideoTexturePlayerBehaviour and wraps it as scene content. A URL config is
 * fetched through DownloadCacheManager, which reuses a cached file, while other configs use their
 * local path directly. A key frame texture can be downloaded as well. The player is configured,
 * told to load, and awaited; a load error destroys its GameObject before throwing. The download
 * fills the first quarter of the reported progress.
 */
using UnityEngine;
using System.Collections;
using System;

using eldalio.Operations;
using Zenvoro.Content.Video;
using Zenvoro.Content.Cache;
using Zenvoro.Content.ARP;

namespace Zenvoro.Content
{
    [ARPLoadOpFactory(ContentType.Video)]
    public class LoadOp_Video : SimpleOperation<IContentLoadOp_Video>, IContentLoadOp, IContentLoadOp_Video
    { 
        #region progress
        /// <summary>
        /// Example: a download at 50% reports 0.5 × 0.25 = 0.125 overall.
        /// </summary>
        private const float progressWorth_DL = 0.25f;
        private const float progressWorth_Load = 0.75f;
        #endregion

        private IContentConfig_Video config = null;
        private ISceneContent loadedContent = null;


        public LoadOp_Video (string filepath)
            : base()
        {
            ContentConfig_Video cfg = new ContentConfig_Video();
            cfg.SetName("Unknown");
            cfg.SetFullFilePath(filepath);

            Init(cfg);
        }

        public LoadOp_Video(IContentConfig config)
            : base()
        {
            Init(config);
        }
        

        #region IContentLoadOp
        public ContentType LoaderType
        {
            get { return ContentType.Video; }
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
            config = wConfig as IContentConfig_Video;

            curOp = VidLoadEnumerator();
        }

        private IEnumerator VidLoadEnumerator()
        {
            // # validate
            if (config == null)
            {
                throw new Exception("LoadOp_Video: appears that no/incorrect config was provided to download");
            }

            Texture2D keyFrameTex = null;

            // #1  the video file
            // the video file path to use for loading the video
            // this will be updated by the download if needed
            // if this is remote, download it and given a file.
            // if local, use at specified location
            string vidPath = null;
            // Only an explicit URL goes through the cache; the cache entry's local file path is
            // used afterwards.
            if (config.IsExplicitlyUrl)
            {
                // file it in cache, then play it
                IDownloadCacheEntry entry = DownloadCacheManager.SharedInstance.DownloadUrlIfNotCached(config.Url);
                while (!entry.IsDone)
                {
                    curProgress = entry.Progress * progressWorth_DL;

                    yield return false;
                }

                // Any non-empty cache error aborts, with the entry's exception as the inner cause.
                if (!String.IsNullOrEmpty(entry.Error))
                {
                    throw new Exception("LoadOp_Video: failed to download video: " + entry.Url, entry.Exception);
                }

                vidPath = entry.FullFilePath;
            }
            else
            {
                vidPath = config.FullFilePath;
            }

            // Set after the download, or straight away for a local file, so both paths reach 0.25.
            curProgress = progressWorth_DL;

            // #2 key frame tex
            if (config.ApplyKeyFrameTex)
            {
                // download it!
                Texture2DDownloadOp texLoadOp = new Texture2DDownloadOp(config.KeyFrameTexUrl);
                // The key frame download has no error check, so a failed one does not stop the
                // load and leaves whatever DownloadedObject returns.
                while (!texLoadOp.IsDone)
                {
                    texLoadOp.MoveNext();
                    yield return false;
                }
                keyFrameTex = texLoadOp.DownloadedObject;
            }


            // #3 load the video into a player behaviour
            VideoTexturePlayerBehaviour vidController
                = new GameObject("Video." + config.Name).AddComponent<VideoTexturePlayerBehaviour>();

            // The if/else below decides the final value: Debug in the editor, otherwise Vuforia
            // for 3D video and UnityFullScreen for flat video.
            vidController.PlayerType = !Application.isEditor ? "Vuforia" : "Debug";
            if (!Application.isEditor)
            {
                vidController.PlayerType = config.ThreeDVideo ? "Vuforia" : "UnityFullScreen";
            }
            else
            {
                vidController.PlayerType = "Debug";
            }
            
            // The player is only loaded, not started, and pauses and resumes with its GameObject's
            // enabled state.
            vidController.PlayAutomatically = false;
            vidController.InitialVideoPath = vidPath;
            vidController.PauseResumeOnEnable = true;
            vidController.Loop = config.Loop;
            vidController.ApplyKeyFrameTex = config.ApplyKeyFrameTex;
            vidController.KeyFrameTex = keyFrameTex;
            
            // LOAD
            vidController.LoadVideo(vidPath);

            while (vidController.IsLoading)
            {
                yield return false;
            }

            // The half-built player object is destroyed before throwing so a failed load leaves
            // nothing in the scene.
            if (!String.IsNullOrEmpty(vidController.Error))
            {
                String err_msg = vidController.Error;
                UnityEngine.Object.Destroy(vidController.gameObject);
                throw new Exception("LoadOp_Video: failed to load video: " + err_msg);
            }
            

            // #4 all done, create the scene content!
            SceneContent_GameObject newContent = new SceneContent_GameObject(vidController.gameObject, true);
            newContent.SetName(config.Name);
            
            // #5 create the content interaction

            SceneContentInteraction_Video newVidI;
            if (config.ThreeDVideo)
            {
                newVidI = new SceneContentInteraction_Video(vidController);
            }
            else
            {
                newVidI = new SceneContentInteraction_Video(vidController, null, null);
            }

            // #5.5 apply additional materials (render, blit, etc)
            IMaterialConfig[] matCfgs = config.MaterialConfigs;
            if (matCfgs != null)
            {
                // Material configs are added in array order; a null array adds none.
                for (int i = 0; i < matCfgs.Length; i++)
                {
                    newVidI.AddMaterial(matCfgs[i]);
                }
            }

            newContent.AddSceneContentInteraction(newVidI);
            newContent.SetContentLevel(config.ContentLevel);

            loadedContent = newContent;
        }
    }
}
