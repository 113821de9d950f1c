/*
 * Replaces the Vuforia video background with a textured plane in front of a chosen camera. Init
 * runs from Start and then every Update while it has failed or has no texture. It registers for
 * background changes, gives Vuforia a texture to render into, builds a quad cropped to the image
 * and mirrored as needed, and scales it to cover the view. A background config change discards the
 * texture and reruns Init, after a frame delay on Android. OnDestroy restores the earlier texture
 * and destroys the objects this component created.
 */
using System.Collections;
using UnityEngine;
using eldalio.Misc;
using Vuforia;

namespace Zenvoro.Content
{
	public class SimpleARCamIniter : MonoBehaviour, IVideoBackgroundEventHandler
	{
		public Camera RenderCam;
		public Material PlaneMaterial;
		/// <summary>
		/// When true, Init turns the plane about its up axis based on the screen orientation and
		/// whether the feed is landscape.
		/// </summary>
		public bool UseOrientationForRotation;
		public bool EditorWebCamIsLandscape = true;
		public ScreenOrientation DefaultScreenOrientation = ScreenOrientation.LandscapeLeft;
		/// <summary>
		/// When true, devices use DefaultScreenOrientation instead of Screen.orientation. The
		/// editor uses EditorWebCamIsLandscape instead of either.
		/// </summary>
		public bool ApplyDefaultScreenOrientation = true;

		private GameObject planeGO;
		private Mesh planeMesh;
		private Material planeMat;
		private Texture2D planeTex;
		/// <summary>
		/// inited holds the last Init result. registered ensures the video background handler is
		/// registered once.
		/// </summary>
		private bool inited, registered;
		/// <summary>
		/// The texture Vuforia used before planeTex, kept so OnDestroy can hand it back.
		/// </summary>
		private Texture2D prevTex;

		/// <summary>
		/// Distance in world units from RenderCam at which the plane sits and the screen corners
		/// are projected.
		/// </summary>
		public float DistanceFromCamera = 10.0f;

		/// <summary>
		/// On Android after a successful init, the reinit is delayed by a coroutine. Otherwise it
		/// runs at once.
		/// </summary>
		void IVideoBackgroundEventHandler.OnVideoBackgroundConfigChanged()
		{
			int? waitFrames = null;
			if (Application.platform == RuntimePlatform.Android && inited)
				waitFrames = 1;
			if (waitFrames != null)
				StartCoroutine(ForceReInitAfterFrames(waitFrames.Value));
			else
				ForceReInit();
		}

		void Start()
		{
			AttemptInit();
		}

		void Update()
		{
			AttemptInit();
		}

		void AttemptInit()
		{
			// Retries while init has failed or ForceReInit has discarded the texture.
			if (!inited || planeTex == null)
				inited = Init();
		}

		/// <summary>
		/// Hands Vuforia back prevTex, or the background plane's texture if none was recorded. It
		/// then destroys the plane object, mesh, material and texture.
		/// </summary>
		void OnDestroy()
		{
			VuforiaBehaviour vuf = (VuforiaBehaviour)FindObjectOfType(typeof(VuforiaBehaviour));
			if (vuf)
				vuf.UnregisterVideoBgEventHandler(this);
			SetDrawVideoBackground(true);
			Texture2D toRestoreTex = (prevTex != null ? prevTex : FindOriginalBGTex());
			VuforiaRenderer.Instance.SetVideoBackgroundTexture(toRestoreTex, GetNativeTextureID(toRestoreTex));
			if (planeGO != null)
				Object.Destroy(planeGO);
			if (planeMesh != null)
				Object.Destroy(planeMesh);
			if (planeMat != null)
				Object.Destroy(planeMat);
			if (planeTex != null)
				Object.Destroy(planeTex);
		}

		private bool Init()
		{
			// Each early false return leaves inited false, so Update tries again next frame. Steps
			// already done, such as registration and texture creation, are not repeated.
			if (planeMat == null && PlaneMaterial == null)
				return false;
			VuforiaBehaviour vufBehaviour = FindObjectOfType<VuforiaBehaviour>();
			if (vufBehaviour == null)
				return false;
			if (!registered)
			{
				vufBehaviour.RegisterVideoBgEventHandler(this);
				SetDrawVideoBackground(false);
				registered = true;
			}
			if (!VuforiaRenderer.Instance.IsVideoBackgroundInfoAvailable())
				return false;
			if (planeTex == null)
			{
				// Created at zero size and handed to Vuforia as the video background texture,
				// together with its native pointer.
				planeTex = new Texture2D(0, 0, TextureFormat.RGB565, false);
				planeTex.filterMode = FilterMode.Bilinear;
				planeTex.wrapMode = TextureWrapMode.Clamp;
			}
			Texture2D curTex = FindCurrentVideoBackgroundTexture();
			// Only the first texture that is not planeTex is recorded, so later reinits keep the
			// original.
			if (prevTex == null && curTex != planeTex)
				prevTex = curTex;
			if (!VuforiaRenderer.Instance.SetVideoBackgroundTexture(planeTex, GetNativeTextureID(planeTex)))
				return false;
			if (RenderCam == null)
				RenderCam = Camera.main;
			if (RenderCam == null)
				return false;

			VuforiaRenderer.VideoTextureInfo texInfo = VuforiaRenderer.Instance.GetVideoTextureInfo();
			if (planeMesh != null)
			{
				Object.Destroy(planeMesh);
				planeMesh = null;
			}

			// The UVs cover only the image part of the larger texture. E.g. a 640x480 image in a
			// 1024x512 texture gives a rect of 0.625 by 0.9375.
			Rect planeUVRect = new Rect(0f, 0f, (float)texInfo.imageSize.x / (float)texInfo.textureSize.x, (float)texInfo.imageSize.y / (float)texInfo.textureSize.y);

			bool flipUVY = false;
			bool flipUVX = false;
			// Unless Vuforia mirroring is ON, the UVs are flipped horizontally in the editor and
			// vertically on devices.
			if (Application.isEditor)
				flipUVX = vufBehaviour.VideoBackGroundMirrored != VuforiaRenderer.VideoBackgroundReflection.ON;
			else
				flipUVY = vufBehaviour.VideoBackGroundMirrored != VuforiaRenderer.VideoBackgroundReflection.ON;

			// A flip starts the rect at its far edge with a negative size, e.g. x 0 and width
			// 0.625 become x 0.625 and width -0.625.
			if (flipUVY || flipUVX)
			{
				float newX, newY;
				float newW, newH;
				if (flipUVX)
				{
					newX = planeUVRect.xMax;
					newW = -planeUVRect.width;
				}
				else
				{
					newX = planeUVRect.x;
					newW = planeUVRect.width;
				}

				if (flipUVY)
				{
					newY = planeUVRect.yMax;
					newH = -planeUVRect.height;
				}
				else
				{
					newY = planeUVRect.y;
					newH = planeUVRect.height;
				}
				planeUVRect.x = newX;
				planeUVRect.y = newY;
				planeUVRect.width = newW;
				planeUVRect.height = newH;
			}

			planeMesh = PlaneCreator.CreatePlane(2, 2, new Vector2(0.5f, 0.5f), planeUVRect);
			Debug.Log("UVRect: " + planeUVRect + " flipx: " + flipUVX + " flipy: " + flipUVY + "\n(" + texInfo.imageSize.x + "," + texInfo.imageSize.y + ") (" + texInfo.textureSize.x + "," + texInfo.textureSize.y + ")");

			if (planeMesh == null)
				return false;

			// Image width over height, e.g. 640x480 gives 1.333, which counts as landscape below.
			float aspectRatio = (float)texInfo.imageSize.x / (float)texInfo.imageSize.y;
			Quaternion orientation = Quaternion.identity;
			bool rot90 = false;

			if (UseOrientationForRotation)
			{
				bool landscape = aspectRatio >= 1f;
				ScreenOrientation curOrientation;
				if (Application.isEditor)
					curOrientation = (EditorWebCamIsLandscape ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait);
				else if (ApplyDefaultScreenOrientation)
					curOrientation = DefaultScreenOrientation;
				else
					curOrientation = Screen.orientation;

				int rotationAngle;
				// Picks a turn angle for each orientation and feed shape. E.g. Portrait with a
				// landscape feed gives 90, which also swaps the width and height the plane must
				// cover.
				switch (curOrientation)
				{
					case ScreenOrientation.Portrait: rotationAngle = (landscape ? 90 : 0); break;
					case ScreenOrientation.LandscapeRight: rotationAngle = (landscape ? 180 : 270); break;
					case ScreenOrientation.PortraitUpsideDown: rotationAngle = (landscape ? 270 : 180); break;
					case ScreenOrientation.LandscapeLeft: rotationAngle = (landscape ? 0 : 90); break;
					default: rotationAngle = 45; break; // should never happen
				}

				Quaternion rotationQuat = (rotationAngle == 0 ? Quaternion.identity : Quaternion.AngleAxis(rotationAngle, Vector3.up));
				rot90 = rotationAngle == 90 || rotationAngle == 270;
				orientation = rotationQuat;
			}

			// Projects the four screen corners to the plane's depth. distW and distH are the
			// visible world width and height there, each the larger of its two edges.
			Vector3 posBL = RenderCam.ScreenToWorldPoint(new Vector3(0, Screen.height, DistanceFromCamera));
			Vector3 posBR = RenderCam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, DistanceFromCamera));
			Vector3 posTL = RenderCam.ScreenToWorldPoint(new Vector3(0, 0, DistanceFromCamera));
			Vector3 posTR = RenderCam.ScreenToWorldPoint(new Vector3(Screen.width, 0, DistanceFromCamera));
			
			float distW = Mathf.Max(Vector3.Distance(posBL, posBR), Vector3.Distance(posTL, posTR));
			float distH = Mathf.Max(Vector3.Distance(posBL, posTL), Vector3.Distance(posBR, posTR));
			float relW = (rot90 ? distH : distW);
			float relH = (rot90 ? distW : distH);

			float scaleW = relW;
			float scaleH = relH;

			// Matches the image aspect, then scales up until both sides are at least the visible
			// size, so the feed fills the view and is cropped rather than bordered. E.g. aspect
			// 1.333 in a 10x5 view (ratio 2) gives scaleH = 10 / 1.333 = 7.5, for a 10 by 7.5
			// plane.
			if (Mathf.Abs(aspectRatio) > Mathf.Abs(distW / distH))
				scaleW = scaleH * aspectRatio;
			else
				scaleH = scaleW / aspectRatio;

			if (scaleW < relW)
			{
				scaleH *= relW / scaleW;
				scaleW = relW;
			}

			if (scaleH < relH)
			{
				scaleW *= relH / scaleH;
				scaleH = relH;
			}

			if (planeMat == null)
				planeMat = new Material(PlaneMaterial);
			planeMat.mainTexture = planeTex;

			if (planeGO == null)
				planeGO = new GameObject("WebCamPlane");

			// Width and height go into the x and z scales. The 270-degree X rotation is combined
			// with the orientation turn, and the editor adds a 180-degree turn about Z.
			planeGO.transform.localScale = new Vector3(scaleW, 1, scaleH);
			planeGO.transform.parent = RenderCam.transform;
			planeGO.transform.localPosition = Vector3.forward * DistanceFromCamera;
			planeGO.transform.localRotation = Quaternion.Euler(270, 0, 0) * orientation;
			if (Application.isEditor)
				planeGO.transform.localRotation = Quaternion.Euler(0, 0, 180) * planeGO.transform.localRotation;
				
			MeshFilter mf = planeGO.GetComponent<MeshFilter>();
			if (mf == null)
				mf = planeGO.AddComponent<MeshFilter>();
			mf.mesh = planeMesh;
			MeshRenderer mr = planeGO.GetComponent<MeshRenderer>();
			if (mr == null)
				mr = planeGO.AddComponent<MeshRenderer>();
			mr.material = planeMat;
			// Puts the plane on this object's layer, so the camera that renders that layer shows
			// it.
			planeGO.layer = gameObject.layer;

			Debug.Log("SimpleARCamIniter.Init: successfully inited tex: " + planeTex.width + " " + planeTex.height + "\n orient: " + orientation + " r90: " + rot90 + " relW : " + relW + " relH: " + relH + " scaW: " + scaleW + " scaH: " + scaleH);
			return true;
		}

		/// <summary>
		/// Yields frames plus one end-of-frame waits, because the loop runs while frames &gt;= 0.
		/// E.g. 1 gives two waits before reinitialising.
		/// </summary>
		IEnumerator ForceReInitAfterFrames(int frames)
		{
			while (frames >= 0)
			{
				frames--;
				yield return new WaitForEndOfFrame();
			}
			ForceReInit();
		}
		/// <summary>
		/// Dropping planeTex makes Init create a new texture and rebuild the mesh and plane
		/// transform.
		/// </summary>
		void ForceReInit()
		{
			if (planeTex != null)
			{
				Object.Destroy(planeTex);
				planeTex = null;
			}
			inited = false;
			AttemptInit();
		}

		/// <summary>
		/// Walks from the AR camera transform to its Camera child, then to BackgroundPlane, and
		/// takes that renderer's main texture. Any missing link returns null.
		/// </summary>
		Texture2D FindOriginalBGTex()
		{
			Transform t = VuforiaManager.Instance.ARCameraTransform;
			if (t == null)
				return null;
			t = t.FindChild("Camera");
			if (t == null)
				return null;
			t = t.FindChild("BackgroundPlane");
			if (t == null)
				return null;
			Renderer ren = t.GetComponent<Renderer>();
			if (ren == null)
				return null;
			Material mat = ren.material;
			if (mat == null)
				return null;
			return mat.mainTexture as Texture2D;
		}

		void SetDrawVideoBackground(bool toState)
		{
		}

		Texture2D FindCurrentVideoBackgroundTexture()
		{
			return VuforiaRenderer.Instance.VideoBackgroundTexture;
		}

		/// <summary>
		/// Returns the texture's native pointer as an int, or -1 for a null texture or a zero
		/// pointer.
		/// </summary>
		int GetNativeTextureID(Texture fromTex)
		{
			if (fromTex != null)
			{
				System.IntPtr texPtr = fromTex.GetNativeTexturePtr();
				if (texPtr != System.IntPtr.Zero)
					return texPtr.ToInt32();
			}
			return -1;
		}
	}
}
