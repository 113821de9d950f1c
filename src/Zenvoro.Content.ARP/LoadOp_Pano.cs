using UnityEngine;
using System.Collections;
using System;
using eldalio.Operations;
using belmevel.Internal;

namespace Zenvoro.Content.ARP
{
    /// <summary>
    /// Handles loading panoramas, no need to override this file as the subclasses are mostly just configuration driven
    /// </summary>
    [ARPLoadOpFactory(ContentType.Panorama)]
    public class LoadOp_Pano : SimpleOperation<ILoadOp_Pano>, ILoadOp_Pano
    {
        // Members
        private IContentConfig_Pano config = null;
        private ISceneContent loadedContent = null;
        private ISceneContent[] associatedContent = null;

        // Interface
        public LoadOp_Pano (IContentConfig config)
        {
            Init(config);
        }

        public LoadOp_Pano (IContentConfig config, ISceneContent[] wAssociatedContent)
        {
            Init(config, wAssociatedContent);
        }

        #region IContentLoadOp Interface
        public ContentType LoaderType { get { return ContentType.Panorama; } }
        public IContentConfig Config { get { return config; } }
        public ISceneContent LoadedContent { get { return loadedContent; } }
        #endregion

        // Private
        private void Init (IContentConfig wConfig, ISceneContent[] wAssociatedContent = null)
        {
            // A config of another type becomes null here. The error is thrown only when the
            // enumerator first runs.
            config = wConfig as IContentConfig_Pano;
            associatedContent = wAssociatedContent;
            curOp = LoadEnumerator();
        }

        private IEnumerator LoadEnumerator ()
        {
            if (config == null)
            {
                throw new System.MissingMemberException("LoadOp_Pano.Config failed to load");
            }

            // Prepare stuff for pano behaviour
            Texture2D panoTex = null;
            SceneContentInteraction_Video videoInteraction = null;

            // Only raw SceneContent entries are inspected, and only the first video interaction
            // found is used.
            if (associatedContent != null)
            {
                for(int i=0; i<associatedContent.Length; i++)
                {
                    ISceneContent c = associatedContent[i];
                    if (c == null)
                    {
                        continue;
                    }

                    // For now, only support raw SceneContent, we might add more functionality here later
                    var cRaw = c as SceneContent;
                    if (cRaw != null)
                    {
                        // Only store the first video
                        if (videoInteraction == null)
                        {
                            videoInteraction = cRaw.GetFirstSceneContentInteraction<SceneContentInteraction_Video>();
                        }
                    }
                }
            }

            // If we don't have a video defined, download our texture
            if (videoInteraction == null && !string.IsNullOrEmpty(config.PrimaryTexUrl))
            {
                // The texture is downloaded only when there is no video and a URL is set. Each
                // step yields false and waits a frame.
                Texture2DDownloadOp texDlOp = new Texture2DDownloadOp(config.PrimaryTexUrl);
                while(!texDlOp.IsDone)
                {
                    texDlOp.MoveNext();

                    yield return false;
                }

                // Check for errors
                if (!string.IsNullOrEmpty(texDlOp.Error))
                {
                    // Any download error aborts the load, keeping the original exception as the
                    // inner exception.
                    throw new Exception("Failed to download primary texture at: " + config.PrimaryTexUrl + "\n" + texDlOp.Error, texDlOp.Exception);
                }

                // Store the result
                panoTex = texDlOp.DownloadedObject;
            }

            // Check for texture existence or a video stream existance
            if (panoTex == null && videoInteraction == null)
            {
                // A pano needs either a texture or a video source.
                throw new System.ArgumentException("No texture or video found to load");
            }

            // Ok, generate the mesh (and texture) we want to display
            var panoMatName = "PanoMaterial_" + config.Name;

            // Add the property to the video if it's a video content
            if (videoInteraction != null)
            {
                // The video case registers a material config with the same name as the mesh
                // material created below, with _MainTex as a Texture2D property.
                MaterialConfig mtlCfg = new MaterialConfig();
                MaterialProperty mtlProp = new MaterialProperty();

                mtlCfg.Name = panoMatName;

                mtlProp.Name = "_MainTex";
                mtlProp.SetFallbackType(MaterialPropertyType.Texture2D);

                mtlCfg.AddProperty(mtlProp);

                videoInteraction.AddMaterial(mtlCfg);
            }

            // Generate the mesh

            // Set a panoRadius
            var panoRadius = (config.Radius.HasValue) ? (config.Radius.Value) : (10f);

            // The radius defaults to 10 when the config leaves it unset.
            var generatedMesh = PanoHelper.GeneratePanoMesh(config.PanoType, config.HorizontalDegrees, panoRadius);

            if (generatedMesh == null)
            {
                throw new System.Exception("Failed to generate mesh of type: " + config.PanoType);
            }

            // Ok, generate a material for this - We are going to use unlit custom for now
            var meshMat = new Material(Shader.Find("Unlit/Texture"));
            // With a video source panoTex is null, so _MainTex starts empty here.
            meshMat.name = panoMatName;

            // Set our panoMap
            meshMat.SetTexture("_MainTex", panoTex);

            // Generate our structure and return it
            var panoGO = new GameObject((!string.IsNullOrEmpty(config.Name)) ? (config.Name) : ("Unknown Pano"));

            // The mesh child is named after the generated mesh and created with its renderer and
            // filter.
            var meshGO = new GameObject(generatedMesh.name, new System.Type[] { typeof(MeshRenderer), typeof(MeshFilter) });

            // Add our mesh
            meshGO.GetComponent<MeshFilter>().mesh = generatedMesh;

            // Add our material
            meshGO.GetComponent<MeshRenderer>().material = meshMat;

            // For example, a north bearing of 90, a pivot of 0.5 and 360 horizontal degrees give
            // 90 - 180 = -90 degrees about Y.
            var rotOffset = config.ImageNorthBearing - (config.ImagePivot * config.HorizontalDegrees);

            meshGO.transform.parent = panoGO.transform;
            meshGO.transform.localPosition = Vector3.zero;
            meshGO.transform.localScale = Vector3.one;
            meshGO.transform.localRotation = Quaternion.Euler(new Vector3(0f, rotOffset, 0f));

            // Check and build our behaviour
            var panoBhvr = panoGO.AddComponent<ScenePanoBehaviour>();

            // Generate our viewConfig for display
            var vCfg = GenerateViewConfig();

            // Check we got a valid one
            if (vCfg == null)
            {
                throw new System.Exception ("Unable to create ViewConfig for pano viewer.");
            }

            // Configure the pano behaviour
            panoBhvr.PanoViewCfg = vCfg;
            // The video interaction and the associated content are handed to the behaviour, even
            // when they are null.
            panoBhvr.VideoInteraction = videoInteraction;
            panoBhvr.ShowOnStart = config.AutoPlay;

            // Store the associated content
            panoBhvr.PanoContent = associatedContent;
            
            // Build our scene content and clean up
            var sc = new SceneContent_GameObject(panoBhvr.gameObject, true);

            // The content is added inactive, and the behaviour is also registered as an
            // interaction so it can toggle visibility.
            sc.SetName(panoBhvr.name);
            sc.SetContentLevel(config.ContentLevel);

            // Add the panoBhvr as an interaction in case we want to change its visibility
            sc.AddSceneContentInteraction(panoBhvr);

            // Deactivate for now
            sc.IsActive = false;

            // We are done
            loadedContent = sc;
        }

        
        /// <summary>
        /// Builds a fresh viewer that generates its own camera and is never reused.
        /// </summary>
        private IViewConfig GenerateViewConfig ()
        {
            // Configure a viewer displaying in standard camera mode with gyro control
            var vCfg = new ViewConfig_StandardCamera();

            vCfg.Name = config.Name;
            vCfg.ShouldGenerateCamera = true;
            vCfg.CanReuseViewer = false;
            vCfg.SupportsInput = true;

            // Add a camera config to set depth to background
            var camCfg = new CameraConfig ();
            // Depth 99 draws after cameras of lower depth. The audio listener is off so this
            // camera adds no second listener.
            camCfg.Depth = 99f;
            camCfg.AudioListener = false;

            vCfg.AddConfig(camCfg);

            // Check which mode we are in
            if (config.UseCompass)
            {
                // Compass mode applies gyro offset correction over 10 seconds without waiting for
                // idle.
                var gyroCmpCfg = new GyroCompassConfig ();
                gyroCmpCfg.WaitForIdle = false;
                gyroCmpCfg.CalculateOffsetDuration = 10f;
                gyroCmpCfg.OffsetRate = 1f;
                gyroCmpCfg.OffsetJumpAngle = 0f;
                gyroCmpCfg.IdleAngleThreshold = 15f;

                vCfg.AddConfig(gyroCmpCfg);
            }
            else
            {
                // Setup standard gyro
                var gyroCfg = new GyroConfig ();

                vCfg.AddConfig(gyroCfg);
            }

            // Start in gyro mode
            var controlsCfg = new CameraControlsConfig ();
            // Both modes start in gyro control with stereo VR off.
            controlsCfg.DefaultControlMode = CameraControlMode.Gyro;

            vCfg.AddConfig(controlsCfg);

            var vrCamCfg = new VRCamConfig ();
            vrCamCfg.StereoAsDefault = false;

            vCfg.AddConfig(vrCamCfg);


            // Return the configured view
            return vCfg;
        }
    }
}
