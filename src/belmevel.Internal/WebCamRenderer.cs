using UnityEngine;

namespace belmevel.Internal {
    /// <summary>
    /// Shows the device camera's picture behind the scene: a camera of its own, below the scene's cameras,
    /// draws the webcam texture over the screen while the renderer is enabled.
    /// </summary>
    public class WebCamRenderer : MonoBehaviour
    {
        public bool FlipX;
        public bool FlipY;

        private Camera bgCam;
        private WebCamTexture webCamTex;

        /// <summary>
        /// Adds a renderer, with its camera at the depth given, to the GameObject.
        /// </summary>
        public static WebCamRenderer Create(GameObject onGO, int? depth)
        {
            Camera cam = onGO.GetComponent<Camera>();
            if (cam == null)
            {
                cam = onGO.AddComponent<Camera>();
            }
            // A culling mask of 0 means this camera draws no scene objects, only the black clear
            // and the texture drawn in OnPostRender.
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = Color.black;
            cam.cullingMask = 0;
            if (depth.HasValue)
            {
                cam.depth = depth.Value;
            }

            WebCamRenderer webCamRenderer = onGO.AddComponent<WebCamRenderer>();
            webCamRenderer.bgCam = cam;
            return webCamRenderer;
        }

        void Awake()
        {
            // Awake already runs inside AddComponent, so Create's assignment of bgCam comes
            // afterwards and wins.
            bgCam = GetComponent<Camera>();
        }

        void OnEnable()
        {
            if (webCamTex == null)
            {
                // The texture is made once and reused across enable and disable; only Play and
                // Stop toggle it.
                webCamTex = new WebCamTexture();
            }
            webCamTex.Play();
            bgCam.enabled = true;
        }

        void OnDisable()
        {
            webCamTex.Stop();
            bgCam.enabled = false;
        }

        void OnDestroy()
        {
            if (webCamTex != null)
            {
                Destroy(webCamTex);
                webCamTex = null;
            }
        }

        void OnPostRender()
        {
            if (webCamTex == null || !webCamTex.isPlaying)
            {
                return;
            }

            // An origin of 1 with a size of -1 mirrors that axis; with FlipX, u runs from 1 down
            // to 0.
            Rect uv = new Rect(FlipX ? 1f : 0f, FlipY ? 1f : 0f, FlipX ? -1f : 1f, FlipY ? -1f : 1f);
            GL.PushMatrix();
            // Bottom is Screen.height and top is 0, so y grows downward and the rect below covers
            // the whole screen.
            GL.LoadPixelMatrix(0, Screen.width, Screen.height, 0);
            Graphics.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), webCamTex, uv, 0, 0, 0, 0, null);
            GL.PopMatrix();
        }
    }
}
