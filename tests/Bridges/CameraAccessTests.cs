/*
 * One test builds a receiver object, a camera and the overlay display, then presses the C key
 * through EngineHost. A couple of frames later it checks the bridge's authorisation, the change
 * events the receiver raised and the centre pixel of the active render texture. TearDown releases
 * the key, the render texture and the created objects, and destroys the bridge's shared instance
 * so the next test starts with a new one.
 */
using System.Collections;
using System.Collections.Generic;
using Brilarex.Utils;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Rendering;

namespace belmevel.Internal
{
	/// <summary>
	/// Off-device the camera access comes from the mock bridge: the editor's C key takes the access away,
	/// the bridge's receiver hears of it, and the camera-denied overlay is drawn over what the camera shows.
	/// </summary>
	[QnDTestFixture]
	public class CameraAccessTests
	{
		private readonly List<GameObject> created = new List<GameObject>();
		private RenderTexture screen;

		[QnDTearDown]
		public void TearDown()
		{
			EngineHost.SetKey(KeyCode.C, false);
			RenderTexture.active = null;
			RenderTexture.ReleaseTemporary(screen);
			foreach (GameObject go in created)
			{
				Object.DestroyImmediate(go);
			}
			CameraAccessBridgeManager.DestroySharedInstance();
		}

		private static bool OverlayShown(RenderTexture target)
		{
			// ReadPixels copies from RenderTexture.active, which the test sets to the screen
			// texture.
			Texture2D read = new Texture2D(target.width, target.height);
			read.ReadPixels(new Rect(0, 0, target.width, target.height), 0, 0);
			// Index of the middle pixel, counting row by row: for a 640 by 480 target, 240 * 640 +
			// 320 = 153920.
			Color32 centre = read.GetPixels32()[(target.height / 2) * target.width + target.width / 2];
			// Opaque pure red is the colour of the display's BGTex, so finding it at the centre
			// means the overlay was drawn.
			return centre.r == 255 && centre.g == 0 && centre.b == 0 && centre.a == 255;
		}

		[QnDTest]
		public IEnumerator EditorKeyDeniesAccessAndShowsOverlay()
		{
			GameObject go = new GameObject("CameraAccess", typeof(EditorInputToggleBehaviour), typeof(CameraAccessBehaviour));
			created.Add(go);
			CameraAccessBehaviour receiver = go.GetComponent<CameraAccessBehaviour>();
			List<bool> changes = new List<bool>();
			receiver.CameraAuthorisationStatusChangedEvent += changes.Add;
			CameraAccessBridgeManager.SharedInstance.SetMsgReceiver(receiver);

			GameObject cam = new GameObject("Cam", typeof(Camera), typeof(CameraEventBroadcaster));
			created.Add(cam);
			Texture2D red = new Texture2D(2, 2);
			red.SetPixels32(new[] { new Color32(255, 0, 0, 255), new Color32(255, 0, 0, 255), new Color32(255, 0, 0, 255), new Color32(255, 0, 0, 255) });
			BelmevelCameraAccessDisplay display = go.AddComponent<BelmevelCameraAccessDisplay>();
			display.BGTex = red;
			display.SetBroadcaster(cam.GetComponent<CameraEventBroadcaster>());
			screen = RenderTexture.GetTemporary(Screen.width, Screen.height);
			RenderTexture.active = screen;

			yield return false;
			Assert.True(CameraAccessBridgeManager.SharedInstance.IsCameraAccessAuthorised(), "access at first");
			Assert.False(OverlayShown(screen), "no overlay while the camera may be used");

			EngineHost.SetKey(KeyCode.C, true);
			// Waits two frames before checking, so the key press can reach the bridge and the
			// receiver and the overlay can be drawn.
			yield return false;
			yield return false;

			Assert.False(CameraAccessBridgeManager.SharedInstance.IsCameraAccessAuthorised(), "access after the C key");
			Assert.AreEqual(new List<bool> { false }, changes, "the receiver's changes");
			Assert.True(OverlayShown(screen), "the overlay is drawn over the camera's picture");
		}
	}
}
