/*
 * Loads an OBJ file from disk as scene content and spreads the parse over several frames. Init
 * keeps the config as an OBJ config and stores the lazy ObjLoadEnumerator in curOp. Each step
 * advances an ObjLoader, whose lines per frame come either from the config or from a file-size
 * estimate in CalculateLinesPerFrameFromConfig. Materials are built through a callback that
 * applies the config's illumination settings. When parsing ends, the loaded objects are parented
 * under one inactive root, the optional transform config is applied, and the root becomes the
 * loaded content.
 */
using UnityEngine;
using System.Collections;
using System;
using eldalio.Operations;
using System.Collections.Generic;
using eldalio.Misc.Obj;
using System.IO;

namespace Zenvoro.Content
{
    /// <summary>
    /// Handles loading an obj file
    /// </summary>
    [Zenvoro.Content.ARP.ARPLoadOpFactory(ContentType.Obj)]
    public class LoadOp_Obj : SimpleOperation<IContentLoadOp_Obj>, IContentLoadOp_Obj
    {
        // Constants
        private const float progressWorth_Parse = 0.75f;
        private const float progressWorth_PostProcess = 0.25f;

        // Members
        private IContentConfig_Obj config = null;
        /// <summary>
        /// Null until parsing succeeds with objects; it stays null if the loader's LoadedObjs is
        /// null.
        /// </summary>
        private ISceneContent loadedContent = null;

        // Interface
        public LoadOp_Obj (string filepath)
        {
            // A bare path becomes a fresh OBJ config named "Unknown" that uses that path.
            var wConfig = new ContentConfig_Obj ();
            wConfig.SetFullFilePath(filepath);
            wConfig.SetName("Unknown");

            Init(wConfig);
        }

        public LoadOp_Obj (IContentConfig config)
        {
            Init(config);
        }

        #region IContentLoadOp Interface
        public ContentType LoaderType { get { return ContentType.Obj; } }
        public IContentConfig Config { get { return config; } }
        public ISceneContent LoadedContent { get { return loadedContent; } }
        #endregion

        // Private
        private void Init (IContentConfig wConfig)
        {
            config = wConfig as IContentConfig_Obj;
            curOp = ObjLoadEnumerator();
        }

        private IEnumerator ObjLoadEnumerator ()
        {
            // Like the file check below, this runs on the first step rather than at construction,
            // since the method is an iterator.
            if (config == null)
            {
                throw new System.MissingMemberException("LoadOp_Obj no config found to load. Are you sure it's a valid config?");
            }

            string filepath = config.FullFilePath;

            // A null or empty path, or one with no file behind it, throws before any loader is
            // created.
            if (string.IsNullOrEmpty(filepath) || !File.Exists(filepath))
            {
                throw new System.MissingMemberException("LoadOp_Obj file at '" + ((filepath != null) ? filepath : "<NULL>") + "' not found.");
            }

            var prefLHS = config.LHS;
            var prefLines = CalculateLinesPerFrameFromConfig();

            //Create a loader
            var loader = ObjLoader.LoaderForFilepath(filepath);

            // We have to make it inactive until we have moved the object around
            loader.ActiveGameObjects = false;

            // We've set this up to provide material generation based belmevel's internal systems
            loader.GenerateMtlFactoryCB = (IObjMtl cb_forMtl) =>
            {
                // Setup some illum models
                IlluminationModel? overriddenIllum = null;
                // Both start null, meaning no forced model and no fallback are passed to
                // GenerateMaterial; the callback reads the config each time a material is built.
                IlluminationModel? fallbackIllum = null;

                // Check if we are trying to overridden the illum model
                if (config.ForceIllum.HasValue)
                {
                    overriddenIllum = (IlluminationModel)config.ForceIllum.Value;
                }

                // Check if we have a fallback illum model
                if (!config.FallbackIllum.HasValue)
                {
                    // An unset FallbackIllum defaults to ColorOn_AmbientOff, while a negative
                    // value leaves the fallback null.
                    fallbackIllum = IlluminationModel.ColorOn_AmbientOff;
                }
                else if (config.FallbackIllum.Value >= 0)
                {
                    fallbackIllum = (IlluminationModel)(config.FallbackIllum.Value);
                }

                // Generate our new material
                return belmevel.Internal.BelmevelResources.SharedInstance.MaterialHelper.GenerateMaterial(cb_forMtl, overriddenIllum, fallbackIllum);
            };

            // Use the provided LHS
            if (prefLHS.HasValue)
            {
                loader.LHS = prefLHS.Value;
            }

            // Null means the config gave neither LinesPerFrame nor a usable MaxFrames estimate, so
            // the loader's own setting is kept.
            if (prefLines.HasValue)
            {
                loader.LinesPerFrame = prefLines.Value;
            }


            // Setup progress stuff
            curProgress = 0f;
            int? maxFrames = null;
            if (config.MaxFrames.HasValue)
            {
                maxFrames = config.MaxFrames.Value;
            }

            // MaxFrames caps the frames that yield. With MaxFrames 2, the first two iterations
            // count it down to 1 and then 0 and yield each time. The third drops it to -1 and sets
            // LinesPerFrame to 0, and from then on the loop steps the loader without yielding
            // until it is done. A MaxFrames of 0 or below never yields, and with no MaxFrames the
            // loop yields after every step.
            while (!loader.IsDone)
            {
                if (maxFrames.HasValue && maxFrames.Value >= 0)
                {
                    maxFrames = maxFrames.Value - 1;

                    if (maxFrames.Value < 0)
                    {
                        loader.LinesPerFrame = 0;
                    }
                }

                // Check inner operation
                loader.MoveNext();

                // Parsing fills the first 0.75 of progress; for example, a loader at 0.5 reports
                // 0.375.
                curProgress = loader.Progress * progressWorth_Parse;

                // Only yield while we still have frames to spend
                if (!maxFrames.HasValue || maxFrames.Value >= 0)
                {

                    // Return cycle
                    yield return false;
                }
            }

            // Check for errors
            if (!string.IsNullOrEmpty(loader.Error))
            {
                throw new Exception("LoadOp_Obj: " + loader.Error);
            }

            // We've completed the parse progress now
            curProgress = progressWorth_Parse;

            // Generate our contents
            if (loader.LoadedObjs != null)
            {
                Transform rawLoadedGO = new GameObject(config.Name).transform;
                // The root starts inactive, so the children activated below stay hidden in the
                // hierarchy until the root is activated.
                rawLoadedGO.gameObject.SetActive(false);

                var loadedObjs = loader.LoadedObjs;

                // Add our children to the representative game object
                foreach(var loadedObj in loadedObjs)
                {
                    if (loadedObj == null)
                    {
                        continue;
                    }
                    
                    if (loadedObj.GameObject != null)
                    {
                        loadedObj.GameObject.SetActive(true);
                        loadedObj.GameObject.transform.parent = rawLoadedGO;
                    }
                }

                // Also apply transform config if present
                var transformConfig = config.TransformConfig;
                // The root has no parent, so setting its world position and rotation places it
                // directly.
                if (transformConfig != null)
                {
                    if (transformConfig.Position.HasValue)
                    {
                        rawLoadedGO.position = transformConfig.Position.Value;
                    }
                    if (transformConfig.Rotation.HasValue)
                    {
                        rawLoadedGO.rotation = transformConfig.Rotation.Value;
                    }
                    if (transformConfig.Scale.HasValue)
                    {
                        rawLoadedGO.localScale = transformConfig.Scale.Value;
                    }
                }

                SceneContent_GameObject sc = new SceneContent_GameObject(rawLoadedGO.gameObject, true);
                sc.SetContentLevel(config.ContentLevel);
                sc.SetName(config.Name);

                loadedContent = sc;
            }

            // Progress reaches 1 even when LoadedObjs was null and no content was produced.
            curProgress = 1f;
            loader = null;
        }

        /// <summary>
        /// Returns null unless LinesPerFrame is set or MaxFrames is positive; an explicit
        /// LinesPerFrame always wins.
        /// </summary>
        private int? CalculateLinesPerFrameFromConfig ()
        {
            int? preferredReadChunk = null;

            if (config.LinesPerFrame.HasValue)
            {
                preferredReadChunk = config.LinesPerFrame.Value;
            }
            else if (config.MaxFrames.HasValue && config.MaxFrames.Value > 0)
            {
                // Compute using available methods
                long fileSize = 0;

                // attempt size using file info
                try
                {
                    FileInfo fInfo = new FileInfo(config.FullFilePath);
                    if (fInfo != null) { fileSize = fInfo.Length; }
                } 
                catch
                {
                    // A size that cannot be read becomes -1, which falls into the zero-divider
                    // case and returns null.
                    fileSize = -1;
                }

                int estLinesDivider = 0;

                // Larger files get a larger divisor: 20 under 10000 bytes, 25 under 50000, 30
                // under 100000, and 35 otherwise.
                if (fileSize <= 0)
                {
                    estLinesDivider = 0;
                }
                else if (fileSize < 10000)
                {
                    estLinesDivider = 20;
                }
                else if (fileSize < 50000)
                {
                    estLinesDivider = 25;
                }else if (fileSize < 100000)
                {
                    estLinesDivider = 30;
                } else
                {
                    estLinesDivider = 35;
                }

                // Estimate the lines we should be processing
                if (estLinesDivider > 0)
                {
                    int estimateLines = (int)fileSize / estLinesDivider;
                    // For example, a 40000-byte file gives 40000 / 25 = 1600 estimated lines, and
                    // MaxFrames 8 then gives 200 lines per frame.
                    preferredReadChunk = estimateLines / config.MaxFrames.Value;
                }
            }

            return preferredReadChunk;
        }
    }
}
