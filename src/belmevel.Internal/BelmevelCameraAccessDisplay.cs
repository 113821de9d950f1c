/*
 * Draws an animated background texture over the camera's output while camera access is reported as
 * not authorised. A broadcaster given to SetBroadcaster calls HandleOnPostRenderEvent after each
 * render. Update re-checks authorisation every StatusUpdateRate seconds of real time and advances
 * the offsets in animVals. The post-render handler reads those offsets to place either one square
 * texture or a set of scrolling strips. In the editor, pressing C flips the mock authorisation
 * flag when the shared bridge is the mock type.
 */
using UnityEngine;
using System.Diagnostics;

namespace belmevel.Internal
{
	public class BelmevelCameraAccessDisplay : MonoBehaviour
	{
		public float StatusUpdateRate;
		public Texture BGTex;
		public Material BGMat;
		public float UpdateRate;
		public float AnimationRateX;
		public float AnimationRateY;
		public float StripOffsetJump;
		public float Strips;
		public float DefaultDPI;

		private Zenvoro.Rendering.CameraEventBroadcaster camEvents;
		private Vector2 animVals;

		private float lastCamAccessCheck = 0;
		private bool camAccessDenied = false;



		/// <summary>
		/// Passing the current broadcaster returns early, so the handler is never added twice;
		/// passing null only detaches the old one.
		/// </summary>
		public void SetBroadcaster(Zenvoro.Rendering.CameraEventBroadcaster broadcaster)
		{
			if (camEvents == broadcaster)
				return;

			if (camEvents != null)
			{
				camEvents.OnPostRenderEvent -= HandleOnPostRenderEvent;
			}

			camEvents = broadcaster;

			if (camEvents != null)
			{
				camEvents.OnPostRenderEvent += HandleOnPostRenderEvent;
			}
		}


		#region MONOBEHAVIOUR
		void Start()
		{
			CheckCameraAccessStatus();
		}

		void Update()
		{
			PerformUnityEditorCheck();

			if (Time.realtimeSinceStartup - lastCamAccessCheck > StatusUpdateRate)
				CheckCameraAccessStatus();

			if (camAccessDenied)
			{
				float move = Time.deltaTime * UpdateRate;
				// C# % keeps the sign of the dividend, so offsets stay in [0,1) for positive rates
				// and in (-1,0] for negative ones.
				animVals.x = (animVals.x + move * AnimationRateX) % 1;
				animVals.y = (animVals.y + move * AnimationRateY) % 1;
			}
		}
		#endregion

		
		private void CheckCameraAccessStatus()
		{
			camAccessDenied = !Brilarex.Utils.CameraAccessBridgeManager.SharedInstance.IsCameraAccessAuthorised();
			lastCamAccessCheck = Time.realtimeSinceStartup;
		}

		private void HandleOnPostRenderEvent(Camera cam)
		{
			if (BGTex == null)
				return;

			if (!camAccessDenied)
				return;

			GL.PushMatrix();
			// Origin is top-left with y growing downward, so the rects below are plain screen
			// pixels.
			GL.LoadPixelMatrix(0, Screen.width, Screen.height, 0);

			float sizeScale = 1;
			// Screen.dpi is 0 when unknown. For example, DefaultDPI 160 on a 320 dpi screen gives
			// 0.5, so Strips 10 becomes 5 taller strips.
			if (Screen.dpi != 0 && DefaultDPI > 0)
				sizeScale = DefaultDPI / Screen.dpi;

			var strips = Strips * sizeScale;

			if (strips <= 0)
			{
				var ratio = (float)BGTex.width / BGTex.height;

				float maxDim = Screen.width <= Screen.height ? Screen.height : Screen.width;

				Rect r = new Rect(0, 0, maxDim, maxDim);
				// The centre y of (2H - maxDim)/2 bottom-aligns the square. On 1920x1080 landscape
				// the square spans y -840 to 1080; in portrait it fills exactly.
				r.center = new Vector2(Screen.width * 0.5f, (Screen.height + (Screen.height - maxDim)) * 0.5f);

				Rect uv = new Rect(0, 0, 1, ratio);

				Graphics.DrawTexture(r, BGTex, uv, 0, 0, 0, 0, BGMat);
			}
			else
			{
				var ratio = (float)BGTex.width / BGTex.height;

				float stripWidth = Screen.width <= Screen.height ? Screen.height : Screen.width;
				float stripHeight = Screen.height / strips;

				Rect r = new Rect(0, 0, stripWidth, stripHeight);
				// For example, a 1920x192 strip with a 2:1 texture gives a uv width of 10/2 = 5.
				Rect uv = new Rect(0, 0, stripWidth / stripHeight / ratio, 1);

				// Starting at -1 covers the gap opened at the top when animVals.y shifts strips
				// down; a fractional strip count still draws a last partial strip.
				for (float i = -1; i < strips; i++)
				{
					r.y = stripHeight * (i + animVals.y);
					uv.x = i + animVals.x;
					Graphics.DrawTexture(r, BGTex, uv, 0, 0, 0, 0, BGMat);
				}
			}

			GL.PopMatrix();
		}

		/// <summary>
		/// Calls to this method are compiled out wherever UNITY_EDITOR is undefined, including the
		/// call in Update.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		private void PerformUnityEditorCheck()
		{
			if (!EditorInputToggleBehaviour.EditorInputAllowed)
				return;

			if (Input.GetKeyDown(KeyCode.C))
			{
				var mockObj = Brilarex.Utils.CameraAccessBridgeManager.SharedInstance as Brilarex.Utils.MockCameraAccessBridge;
				if (mockObj != null)
				{
					mockObj.Mock_IsCameraAccessAuthorised = !mockObj.Mock_IsCameraAccessAuthorised;
				}
			}
		}
	}
}
