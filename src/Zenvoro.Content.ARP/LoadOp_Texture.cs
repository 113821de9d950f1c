/*
 * Downloads a texture and wraps it in a new GameObject that carries a SceneTextureBehaviour. When
 * 3D output is requested, it also adds one textured plane mesh child per plane config, or a single
 * default plane. The parent's transform is then set from the config, and the object becomes a
 * SceneContent_GameObject with the behaviour as its interaction. GenerateThreeDTextureMesh sizes
 * each plane from the configured width, height or aspect ratio and builds a material from a shader
 * name and its properties. It binds the texture to the first Texture2D property or to _MainTex and
 * adds a box collider unless one is turned off.
 */
using UnityEngine;
using System.Collections;
using System;

using eldalio.Operations;
using eldalio.Misc;
using Zenvoro.Content.Video;

namespace Zenvoro.Content.ARP
{
    /// <summary>
    /// Tags this loader with the Texture content type for ARPLoadOpFactory.
    /// </summary>
    [ARPLoadOpFactory(ContentType.Texture)]
    public class LoadOp_Texture : SimpleOperation<ILoadOp_Texture>, IContentLoadOp, ILoadOp_Texture
    { 
        private IContentConfig_Texture config = null;
        private ISceneContent loadedContent = null;
        private SceneUILoadedDelegate onLoadedCB = null;

        /// <summary>
        /// Path form: takes a full file path and names the content "Unknown".
        /// </summary>
        public LoadOp_Texture (string path)
            : base()
        {
            ContentConfig_Texture cfg = new ContentConfig_Texture();
            cfg.SetFullFilePath(path);
            cfg.SetName("Unknown");

            Init(cfg);
        }

        public LoadOp_Texture(IContentConfig config)
            : base()
        {
            Init(config);
        }

        #region IContentLoadOp
        public ContentType LoaderType
        {
            get { return ContentType.Texture; }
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
            // A config of another type leaves this null, and the enumerator throws on its first
            // step.
            config = wConfig as IContentConfig_Texture;

            curOp = LoadEnumerator();
        }

        private IEnumerator LoadEnumerator()
        {
            // validate
            if (config == null)
            {
                throw new MissingMemberException("LoadOp_Texture.Config failed to load");
            }

            // load the sucker
            Texture loadTex = null;
            Texture2DDownloadOp texDlOp = new Texture2DDownloadOp(config.Url);
            // IsDone is checked before each MoveNext, and one frame is yielded per download step.
            while (!texDlOp.IsDone)
            {
                texDlOp.MoveNext();
                yield return false;
            }
            // Any non-empty download error aborts, keeping the download's own exception as the
            // inner cause.
            if (!String.IsNullOrEmpty(texDlOp.Error))
            {
                throw new Exception(
                    "Failed to download texture at: " + texDlOp.Url + "\n" + texDlOp.Error,
                    texDlOp.Exception);
            }
            loadTex = texDlOp.DownloadedObject;

            // all good, check for null just in case
            if (loadTex == null)
            {
                throw new Exception(
                    "Failed to load texture at: " + texDlOp.Url);
            }

            loadTex.name = (config.Name);

            // BASIC LOADED SCENE CONTENT
            // Creation a behaviour and set the sceneContent type to use the behaviour
            SceneTextureBehaviour texB = new GameObject(config.Name).AddComponent<SceneTextureBehaviour>();
            texB.Tex = loadTex;

            // Scene Content Mesh Gen
            if ((config.ThreeD ?? ((config.PlaneConfigs != null ? config.PlaneConfigs.Length : 0) > 0)))
            {
                // generate different meshgos
                IPlaneMeshConfig[] planeCFGs = config.PlaneConfigs;
                // Reachable only when ThreeD is true without planes; a single default plane is
                // used then.
                if (planeCFGs == null || planeCFGs.Length == 0)
                {
                    PlaneMeshConfig defaultCFG = new PlaneMeshConfig();
                    planeCFGs = new IPlaneMeshConfig[] { defaultCFG };
                }


                for (int i = 0; i < planeCFGs.Length; i++)
                {
                    // The plane's own material config takes priority over the texture-level one
                    // and is passed as the custom material, which GenerateThreeDTextureMesh
                    // prefers.
                    GameObject meshGO = GenerateThreeDTextureMesh(
                        loadTex, 
                        planeCFGs[i],
                        planeCFGs[i].MaterialConfig ?? config.MaterialConfig);
                    // Null comes back only for a missing texture or plane config.
                    if (meshGO == null)
                    {
                        throw new Exception("Unable to generate 3D transform");
                    }

                    // adding child obj to texture object
                    meshGO.transform.parent = texB.transform;
                }
            }

            // setup the behaviors transform
            ITransformConfig tConfig = config.TransformConfig;
            // Applied after the children are parented, so the planes move and rotate with the
            // texture object; unset parts keep their defaults.
            if (tConfig != null)
            {
                if (tConfig.Position != null)
                {
                    texB.transform.position = tConfig.Position.Value;
                }
                if (tConfig.Rotation != null)
                {
                    texB.transform.rotation = tConfig.Rotation.Value;
                }
                if (tConfig.Scale != null)
                {
                    texB.transform.localScale = tConfig.Scale.Value;
                }
            }

			// SCENE CONTENT RESULT
            // create the scene content
            SceneContent_GameObject sc = new SceneContent_GameObject(texB.gameObject, true);
            sc.SetName(config.Name);
            sc.SetContentLevel(config.ContentLevel);

			
			// publish the newly created scenecontent by assign it to the op result property
            sc.AddSceneContentInteraction(texB);
            loadedContent = sc;
        }

        /// <summary>
        /// Returns null for a missing texture or plane config and throws when the shader or texture
        /// slot is unusable.
        /// </summary>
        private static GameObject GenerateThreeDTextureMesh(
            Texture forTex,
            IPlaneMeshConfig config,
            IMaterialConfig customMaterialConfig = null,
            ITransformConfig customTransformConfig = null)
        {
            if (forTex == null)
            {
                return null;
            }

            if (config == null)
            {
                return null;
            }

            // The configured aspect ratio wins over the texture's own width-to-height ratio.
            float aspectRatio = (config.AspectRatio ?? ((float)forTex.width / (float)forTex.height));

            float planeWidth, planeHeight;
            // Example with a 1024×512 texture (aspect 2): Width 4 gives a height of 2, Height 3
            // gives a width of 6, and neither gives a 1024×512-unit plane.
            if (config.Width != null && config.Height != null)
            {
                planeWidth = config.Width.Value;
                planeHeight = config.Height.Value;
            }
            else if (config.Width != null)
            {
                planeWidth = config.Width.Value;
                // An aspect ratio of 0 gives a height of 0 instead of dividing by zero.
                planeHeight = (aspectRatio == 0 ? 0 : config.Width.Value / aspectRatio);
            }
            else if (config.Height != null)
            {
                planeWidth = config.Height.Value * aspectRatio;
                planeHeight = config.Height.Value;
            }
            else
            {
                // default to same size as texture
                planeWidth = forTex.width;
                planeHeight = forTex.height;
            }

            // Generate a 3D plane with center pivot and size of asset in meters
            PlaneCreator.PlaneConfig planeCFG = default(PlaneCreator.PlaneConfig);
            planeCFG.Rows = config.Rows;
            planeCFG.Cols = config.Cols;
            planeCFG.Width = planeWidth;
            planeCFG.Height = planeHeight;
            // Without a pivot, the plane is centred on its origin.
            planeCFG.Pivot = config.Pivot ?? new Vector2(0.5f, 0.5f);
            Mesh planeMesh = PlaneCreator.CreatePlane(planeCFG);

            // Generate the mesh material. Maps the loaded texture to the plane
            Material mat = null;
            string texParamString = null;

            // A caller-supplied material config overrides the plane's own.
            IMaterialConfig matCfg = customMaterialConfig ?? config.MaterialConfig;
            string matName = null;
            string matShaderName = null;
            if (matCfg != null)
            {
                matName = matCfg.Name;
                matShaderName = matCfg.ShaderName;
            }

            // Falls back to the plane name for the material name, and to the unlit texture shader
            // when no shader is named.
            if (String.IsNullOrEmpty(matName))
            {
                matName = (config.Name ?? "Unnamed Plane Mat");
            }
            if (String.IsNullOrEmpty(matShaderName))
            {
                matShaderName = "Unlit/Texture";
            }

            // Shader.Find returns null for a shader it cannot find, which is turned into an
            // exception.
            Shader matShader = Shader.Find(matShaderName);
            if (matShader == null)
            {
                throw new Exception(String.Format("Unable to use shader '{0}'", matShaderName));
            }
            mat = new Material(matShader);

            if (matCfg != null)
            {
                IMaterialProperty[] matProps = matCfg.Properties;
                if (matProps != null)
                {
                    // The first Texture2D property only chooses which slot receives the texture;
                    // later Texture2D entries are ignored, and all other properties are applied as
                    // given.
                    foreach (IMaterialProperty prop in matProps)
                    {
                        if (prop.Type == MaterialPropertyType.Texture2D)
                        {
                            if (String.IsNullOrEmpty(texParamString))
                            {
                                texParamString = prop.Name;
                            }
                        }
                        else
                        {
                            // pass along to the material
                            prop.Apply(mat);
                        }
                    }
                }
            }

            if (mat == null)
            {
                throw new Exception("Unable to generate mesh material");
            }

            if (String.IsNullOrEmpty(texParamString))
            {
                texParamString = "_MainTex";
            }

            // Fails loudly rather than setting a texture slot the shader lacks.
            if (!mat.HasProperty(texParamString))
            {
                throw new Exception(String.Format(
                    "Texture property '{0}' not found in shader '{1}'", texParamString, mat.shader.name));
            }
            mat.SetTexture(texParamString, forTex);

            // Create the GameObject and set its properties
            // Attach a MeshRenderer to our container with the material of the texture we have loaded
            // Assign the mesh we have created to that component
            GameObject container = new GameObject(
                (!String.IsNullOrEmpty(config.Name) ? config.Name : "TexMesh"));
            MeshFilter mf = container.AddComponent<MeshFilter>();
            mf.sharedMesh = planeMesh;
            MeshRenderer mr = container.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;

            // Add a collider to our mesh?
            if (!(config.HasCollider == false))
            {
                BoxCollider meshCollider = container.AddComponent<BoxCollider>();
                // Renderer bounds are in world space, but the container is still at the origin, so
                // they match the mesh; the y size is padded by 0.02.
                Bounds meshBounds = mr.bounds;
                meshCollider.center = meshBounds.center;
                meshCollider.size = meshBounds.size + new Vector3(0f, 0.02f, 0f);
            }

            // The transform comes last so the collider above is sized before any move, rotation or
            // scale.
            ITransformConfig transCFG = customTransformConfig ?? config.TransformConfig;
            if (transCFG != null)
            {
                if (transCFG.Position != null)
                {
                    container.transform.position = transCFG.Position.Value;
                }
                if (transCFG.Rotation != null)
                {
                    container.transform.rotation = transCFG.Rotation.Value;
                }
                if (transCFG.Scale != null)
                {
                    container.transform.localScale = transCFG.Scale.Value;
                }
            }

            return container;
        }
    }
}
