/*
 * Builds a panorama hotspot as an inactive GameObject scene content placed on the sphere of the
 * nearest ancestor panorama config. The enumerator first walks up the config's parents to find
 * that panorama config. It then turns the hotspot's UV coordinates into a point at a fraction of
 * the panorama radius and rotates that point by the panorama's bearing offset. When a texture URL
 * is set, it loads a single textured plane through a nested SceneContentLoadOp and attaches it as
 * an inactive child. Failures are raised as exceptions inside the enumerator, and LoadedContent is
 * set only on success.
 */
using UnityEngine;
using System.Collections;
using System;

using eldalio.Operations;
using Zenvoro.Content.Video;

namespace Zenvoro.Content.ARP
{
    /// <summary>
    /// Tags this loader with the PanoramaHotspot content type for ARPLoadOpFactory.
    /// </summary>
    [ARPLoadOpFactory(ContentType.PanoramaHotspot)]
    public class LoadOp_PanoHotspot : SimpleOperation<ILoadOp_PanoHotspot>, IContentLoadOp, ILoadOp_PanoHotspot
    {
        /// <summary>
        /// Holds null when the supplied config is not a hotspot config; LoadEnumerator then throws
        /// on its first step.
        /// </summary>
        private IContentConfig_PanoHotspot config = null;
        private ISceneContent loadedContent = null;

        // the other content associated with this op, present for ordering
        // and/or relative purposes
        // ex: the panorama texture used for hotspot texture coords
        private ISceneContent[] associatedContent = null;

        public LoadOp_PanoHotspot(IContentConfig config)
            : base()
        {
            Init(config);
        }

        public LoadOp_PanoHotspot(IContentConfig config, ISceneContent[] wAssociatedContent)
            : base()
        {
            Init(config, wAssociatedContent);
        }

        #region IContentLoadOp
        public ContentType LoaderType
        {
            get { return ContentType.PanoramaHotspot; }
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

        
        private void Init(IContentConfig wConfig, ISceneContent[] wAssociatedContent = null)
        {
            config = wConfig as IContentConfig_PanoHotspot;
            associatedContent = wAssociatedContent;

            // The enumerator body runs lazily, so the validation below happens on the first
            // MoveNext and not in the constructor.
            curOp = LoadEnumerator();
        }

        private IEnumerator LoadEnumerator()
        {
            // validate
            if (config == null)
            {
                throw new MissingMemberException("LoadOp_PanoHotspot.Config failed to load");
            }

            IContentConfig_Pano panoConfig = null;

            // Starts from the parent, not the hotspot config itself, and stops at the first
            // ancestor that is a panorama config, so the nearest one wins.
            IContentConfig parentConfig = config.Parent;
            while (parentConfig != null && panoConfig == null)
            {
                panoConfig = parentConfig as IContentConfig_Pano;
                parentConfig = parentConfig.Parent;
            }

            if (panoConfig == null)
            {
                throw new MissingMemberException("LoadOp_PanoHotspot failed to find parent panorama config");
            }

            // gui texture url
            string texURL = config.Url;

            #region hs texture
            // hotspot texture
            GameObject hsGO = new GameObject(config.Name ?? "Hotspot");
            SceneContent_GameObject sc = new SceneContent_GameObject(hsGO, true);
            sc.SetName(config.Name);
            sc.SetContentLevel(config.ContentLevel);
            sc.IsActive = false;

            #region hs texture sub-texture
            // With no texture URL, the result is just the empty inactive hotspot object with no
            // child.
            if (!String.IsNullOrEmpty(texURL))
            {
                // hs texture itself
                ContentConfig_Texture texCfg = new ContentConfig_Texture();
                texCfg.SetUrl(texURL);

                // convert texture coordinates to world position
                // plane forward should be -z
                Vector3 panoCenter = Vector3.zero;
                // Defaults give a radius of 10, the image centre (0.5, 0.5) and a depth of 0.9, so
                // the hotspot sits 9 units from the centre, inside the sphere.
                float panoRadius = panoConfig.Radius ?? 10f;
                PanoType panoType = panoConfig.PanoType;
                Vector2 hsUV = config.UVCoord ?? new Vector2(0.5f, 0.5f);
                float hsDepth = panoRadius * (config.Depth ?? 0.9f);

                // Squeezes U into the covered arc, e.g. a 180° panorama with u = 0.5 gives 0.25,
                // which the sphere mapping places a quarter turn (90°) around.
                if (panoConfig.HorizontalDegrees != 360f)
                {
                    // assuming left-focused
                    hsUV.x *= panoConfig.HorizontalDegrees / 360f;
                }

                // Only the Default and Sphere pano types yield a position; every other type gets
                // null and the load fails.
                Vector3? rawPos = PositionForTextureCoords(hsUV, panoType, hsDepth);
                if (rawPos == null)
                {
                    throw new Exception("Unable to determine hotspot position.");
                }

                // rotate around y axis for image offset
                float rotOffset = panoConfig.ImageNorthBearing - (panoConfig.ImagePivot * panoConfig.HorizontalDegrees);
                // The nullable vector is lifted through the multiply, so this rotates the point
                // about the world y axis around the panorama centre.
                rawPos = Quaternion.Euler(0f, rotOffset, 0f) * rawPos;

                // now offset by pano position
                Vector3 hsPos = panoCenter + rawPos.Value;

                // now determine rotation to look at the pano pivot
                Quaternion hsRot = Quaternion.LookRotation(hsPos - panoCenter) * Quaternion.Euler(-90f, 0f, 0f);

                // hs dimention overrides
                float? hsWidth = config.Width;
                float? hsHeight = config.Height;
                if (hsWidth != null)
                {
                    hsWidth *= panoRadius * 2f;
                }
                if (hsHeight != null)
                {
                    hsHeight *= panoRadius * 2f;
                }

                #region tex material
                // Set on the texture config, so the plane below, which has no material of its own,
                // falls back to this unlit transparent material.
                texCfg.MaterialConfig = new MaterialConfig()
                {
                    Name = "PanoParent_Hotspot" + config.Name,
                    ShaderName = "Unlit/Transparent"
                };
                #endregion
                texCfg.SetName(hsGO.name);
                // One plane carries the computed world position and rotation, so the placement
                // lives on the mesh rather than on the hotspot GameObject.
                texCfg.PlaneConfigs = new IPlaneMeshConfig[]
                {
                    new PlaneMeshConfig()
                    {
                        Name = texCfg.Name,
                        Pivot = config.Pivot,
                        Width = hsWidth,
                        Height = hsHeight,
                        TransformConfig = new TransformConfig()
                        {
                            Position = hsPos,
                            Rotation = hsRot
                        }
                    }
                };

                // Drives the nested load inline, yielding once per step so the hotspot load
                // spreads over frames like the child it waits on.
                SceneContentLoadOp texLoadOp = new SceneContentLoadOp(texCfg);
                while (texLoadOp.MoveNext())
                {
                    yield return false;
                }
                if (texLoadOp.Exception != null)
                {
                    throw new Exception("Failed to load hotspot texture.", texLoadOp.Exception);
                }

                // good to go
                SceneContent childC = texLoadOp.LoadedContent as SceneContent;
                // Kept inactive like its parent, so nothing is shown until the caller activates
                // the content.
                childC.IsActive = false;
                sc.AddChild(childC);
            }
            #endregion
            #endregion

            // Published only after every step succeeded, so an exception above leaves
            // LoadedContent null.
            loadedContent = sc;
        }

        #region Helper Methods
        /// <summary>
        /// Returns null for unsupported pano types so the caller can reject them; radius scales the
        /// unit-sphere point.
        /// </summary>
        private Vector3? PositionForTextureCoords(Vector2 coords, PanoType forPanoType, float radius=1f)
        {
            switch (forPanoType)
            {
                case PanoType.Default:
                case PanoType.Sphere:
                    return PointOnSphereForTextureCoords(coords, radius);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Worked values: (0.5, 0.5) gives la = 0 and lo = -2.5π, i.e. (0, 0, -r); u = 0.25 gives
        /// (r, 0, 0); u = 0 gives (0, 0, r); v = 0 gives y = -r and v = 1 gives y = +r.
        /// </summary>
        private Vector3 PointOnSphereForTextureCoords(Vector2 coords, float radius = 1f)
        {
            // vertical = latitude
            // 0 = top..  PI/2 = middle   ...  PI = south pole
            // horizontal = longitute
            // 0..2PI counter clockwise
            float la = (coords.y * Mathf.PI) - (Mathf.PI / 2f);
            float lo = -(coords.x * (Mathf.PI * 2f) + (Mathf.PI * 1.5f));

            // standard spherical coord calc
            float x = radius * Mathf.Cos(la) * Mathf.Cos(lo);
            float y = radius * Mathf.Sin(la);
            float z = radius * Mathf.Cos(la) * Mathf.Sin(lo);

            return new Vector3(x, y, z);
        }
        #endregion
    }
}
