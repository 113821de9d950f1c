using UnityEngine;
using System.Collections;
using System;
using eldalio.Operations;
using belmevel.Internal;

namespace Zenvoro.Content
{
    /// <summary>
    /// Handles loading asset bundles
    /// </summary>
    [ARP.ARPLoadOpFactory(ContentType.AssetBundle)]
    public class LoadOp_AssetBundle : SimpleOperation<IContentLoadOp_AssetBundle>, IContentLoadOp_AssetBundle
    {
        // Constants
        private const float progressWorth_Download = 1f;

        // Members
        private IContentConfig config = null;
        private SceneContent loadedContent = null;

        // Interface
        public LoadOp_AssetBundle (string filepath)
        {
            // Wraps a bare path in a config so that Config and its Name are set on both
            // construction paths.
            var wConfig = new DummyContentConfig(filepath, ContentType.AssetBundle);
            wConfig.SetName("Unknown");

            Init(wConfig);
        }

        public LoadOp_AssetBundle (IContentConfig config)
        {
            Init(config);
        }

        #region IContentLoadOp Interface
        public ContentType LoaderType { get { return ContentType.AssetBundle; } }
        public IContentConfig Config { get { return config; } }
        public ISceneContent LoadedContent { get { return loadedContent; } }
        #endregion

        // Private
        private void Init (IContentConfig wConfig)
        {
            config = wConfig;
            // Loads from Url, not FullFilePath.
            curOp = BundleLoadEnumerator(wConfig.Url);
        }

        private IEnumerator BundleLoadEnumerator(string filepath)
        {
            // For now we are assuming we have been given a URL
            if (!filepath.Contains("://"))
            {
                filepath = "file://" + filepath;
            }

            AssetBundleDownloadOp bundleDL = new AssetBundleDownloadOp(filepath);

            // Download bundle and wait for it to finish
            while (!bundleDL.IsDone)
            {
                bundleDL.MoveNext();

                // progressWorth_Download is 1, so this mirrors bundleDL: 0 to 0.5 while
                // downloading, then 1 once it finishes.
                curProgress = bundleDL.Progress * progressWorth_Download;

                yield return false;
            }

            // Checked after the loop, so a failed download stops here before any bundle is used.
            if (!string.IsNullOrEmpty(bundleDL.Error))
            {
                throw new Exception("LoadOp_AssetBundle: " + bundleDL.Error);
            }

            if (bundleDL.DownloadedObject == null)
            {
                throw new Exception("LoadOp_AssetBundle: Failed to find bundle in downloaded file.");
            }

            // We've successfully downloaded the bundle, set final progress in case this ends immediately
            curProgress = progressWorth_Download;

            IAssetBundleBridge loadedBundle = null;
            Transform loadedBundleMainAsset = null;

            // Attempt creation of asset bundle loading bridge
            loadedBundle = AssetBundleBridgeManager.SharedInstance.BridgeForBundle(bundleDL.DownloadedObject);

            // Without a bridge, neither the main asset nor the component passes below can run.
            if (loadedBundle == null)
            {
                throw new Exception("Failed to load bundle");
            }

            // Prepare an error checking object
            string loadError = null;

            // Prepare a callback for loading the bundle's main asset
            var loadObjectCB = new AssetBundleLoadDelegate<UnityEngine.Object>((cb_loadedObj, cb_error) =>
            {
                // Store error inside an external variable
                if (string.IsNullOrEmpty(cb_error))
                {
                    // A main asset that is not a GameObject is dropped without setting loadError,
                    // so it fails on the null check after the load loop.
                    if (cb_loadedObj is GameObject)
                    {
                        // Only this instance is changed by the passes below, not the bundle's
                        // asset.
                        var goRef = GameObject.Instantiate(cb_loadedObj) as GameObject;
                        loadedBundleMainAsset = goRef.transform;
                    }
                }
                else
                {
                    loadError = cb_error;
                }
                return;
            });

            // Create the asset loading operation
            var loadOp = loadedBundle.LoadMainAssetAsyncOperation(loadObjectCB);

            // Run the operation
            while (loadOp.MoveNext())
            {
                // loadError and loadedBundleMainAsset are read only once this loop has ended.
                yield return false;
            }

            // Check for errors
            if (!string.IsNullOrEmpty(loadError))
            {
                throw new Exception("Failed to load mainAsset of bundle: " + loadError);
            }

            if (loadedBundleMainAsset == null)
            {
                throw new Exception("Failed to load mainAsset of bundle.");
            }

            if (loadedBundleMainAsset != null)
            {
                // Without the includeInactive flag, renderers under inactive children are skipped,
                // unlike the passes below.
                var renderers = loadedBundleMainAsset.GetComponentsInChildren<Renderer>();

                foreach(Renderer render in renderers)
                {
                    foreach(Material mat in render.sharedMaterials)
                    {
                        if (mat != null && mat.shader != null)
                        {
                            var relShaderName = mat.shader.name;

                            // If we see eldalio in the shader name, we assume it is for this project, so convert it to belmevel shader name
                            if (relShaderName.IndexOf("eldalio") != -1)
                            {
                                // For example "eldalio/Unlit" becomes "belmevel/Unlit"; every
                                // occurrence in the name is replaced.
                                relShaderName = relShaderName.Replace("eldalio", "belmevel");
                            }

                            // keep the bundle's own shader where the build has none of that name
                            Shader found = Shader.Find(relShaderName);
                            // Where Shader.Find returns null, the material keeps the shader it
                            // came with.
                            if (found != null)
                            {
                                // sharedMaterials are changed in place, so every renderer using
                                // these materials gets the swapped shader.
                                mat.shader = found;
                            }
                        }
                    }
                }

                //Add new Behaviours
                
                var currentAnimations = loadedBundleMainAsset.GetComponentsInChildren<Animation>(true);

                // Inactive children are included, so animations that start disabled get a sequence
                // behaviour too.
                foreach(Animation anim in currentAnimations)
                {
                    var currAnimSeq = anim.GetComponent<AnimSequenceBehaviour>();

                    // An existing AnimSequenceBehaviour keeps its settings; only newly added ones
                    // are set to Resume.
                    if (currAnimSeq == null)
                    {
                        currAnimSeq = anim.gameObject.AddComponent<AnimSequenceBehaviour>();

                        // Currently default to resume
                        currAnimSeq.SequenceBehaviour = AnimSequenceBehaviour.AnimEnableDisableType.Resume;

                    }
                }

                // Setup look at classes and remove the component
                var currentLookAts = loadedBundleMainAsset.GetComponentsInChildren<LookAtConfigComponent>(true);
                foreach(LookAtConfigComponent lookAt in currentLookAts)
                {

                    var searchName = lookAt.DestTransformName;
                    if (string.IsNullOrEmpty(searchName))
                    {
                        // This skips the Destroy at the end of the loop, so a
                        // LookAtConfigComponent with no name stays on its object.
                        continue;
                    }

                    // Store our accepted inputs
                    UpdateLookAtTransformLogic searchCB = null;
                    // For each component, lookAtT or searchCB gets set, or neither for an unknown
                    // customsearch_ name or a path Find misses.
                    Transform lookAtT = null;

                    // Check what search term we are looking for
                    if (string.IsNullOrEmpty(searchName)) { /* Do nothing */ }
                    else if (searchName.StartsWith("customsearch_"))
                    {
                        // This is a customsearch, deal with it
                        if (searchName == "customsearch_MainCamera")
                        {
                            // Keeps the current target while it is active, otherwise falls back to
                            // Camera.main, or to the old target if there is no main camera.
                            searchCB = (Transform cb_currentT) =>
                            {
                                if (cb_currentT != null && cb_currentT.gameObject.activeInHierarchy == true)
                                {
                                    return cb_currentT;
                                }
                                var currCam = Camera.main;
                                if (currCam == null)
                                {
                                    return cb_currentT;
                                }
                                return currCam.transform;
                            };
                        }
                    }
                    else
                    {
                        // This is just a definition of a transform, get it and use it
                        var relT = loadedBundleMainAsset.Find(searchName);
                        // Transform.Find takes a path relative to the main asset, for example
                        // "Body/Head".
                        if (relT != null)
                        {
                            lookAtT = relT;
                        }
                    }

                    // Check if we have a valid lookAt transform or a search function
                    if (lookAtT != null || searchCB != null)
                    {
                        var behaviour = lookAt.gameObject.AddComponent<LookAtTransformBehaviour>();

                        // One of these two is null here; the behaviour receives both.
                        behaviour.LookAtObject = lookAtT;
                        behaviour.SetSearchCallback(searchCB);
                        behaviour.IgnoreY = lookAt.IgnoreY;
                        behaviour.Rate = lookAt.Rate;
                        behaviour.RateIsDegrees = lookAt.RateIsDegrees;
                    }
                    else
                    {
                        // The config component is still destroyed after this warning, so the
                        // look-at is lost.
                        UnityEngine.Debug.LogWarning("Unable to find search coniditions for object: '" + lookAt.name + "'\nSearch name '" + searchName + "'");

                    }
                    // Remove the component, we are done with it
                    UnityEngine.GameObject.Destroy(lookAt);
                }


                // Set up gyro objects and remove the config component
                var currentGyro = loadedBundleMainAsset.GetComponentsInChildren<GyroConfigComponent>(true);
                foreach(GyroConfigComponent gyro in currentGyro)
                {
                    // Settings are copied before the config component is destroyed; Destroy takes
                    // effect only at the end of the frame.
                    var behaviour = gyro.gameObject.AddComponent<Zenvoro.Motion.SharedGyroBehaviour>();

                    behaviour.HorizontalOnly = gyro.BearingOnly;
                    behaviour.ApplyToWorldRotation = gyro.WorldRotation;
                    behaviour.Rate = gyro.Rate;
                    behaviour.RateIsDegrees = gyro.RateIsDegrees;
                    // RespectInitialRotation maps to CalculateOffsetAtStart, and BearingOnly maps
                    // to HorizontalOnly.
                    behaviour.CalculateOffsetAtStart = gyro.RespectInitialRotation;

                    // Remove the component, we are done with it
                    UnityEngine.GameObject.Destroy(gyro);
                }
            }

            // We have completed loading
            loadedContent = new SceneContent_GameObject(loadedBundleMainAsset.gameObject, true);
            // With the filepath constructor this name is always "Unknown".
            loadedContent.SetName(config.Name);
            loadedContent.SetContentLevel(config.ContentLevel);

            // Attach Interactions
            if (loadedBundleMainAsset != null)
            {
                // The interaction holds the bundle bridge, so it can reach the bundle after
                // loading.
                loadedContent.AddSceneContentInteraction(new SceneContentInteraction_AssetBundle(loadedBundle));
                loadedContent.AddSceneContentInteraction(new SceneContentInteraction_AnimPlayer(loadedBundleMainAsset.gameObject));
            }
        }
    }
}
