using System.Collections;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Content.ARP;

namespace Zenvoro.Content
{
	/// <summary>
	/// A finger dragged on the screen turns the standard viewer's camera, and its pitch stops at the configured limit.
	/// </summary>
	[QnDTestFixture]
	public class CameraPanTests
	{
		private SceneViewer viewer;

		[QnDTearDown]
		public void TearDown()
		{
			// Called with no touches, this clears the fed touches so a later test starts with
			// none.
			EngineHost.SetTouches();
			if (viewer != null)
			{
				Object.DestroyImmediate(viewer.gameObject);
			}
		}

		/// <summary>
		/// eulerAngles.x lies in [0, 360), and values above 180 are mapped to negatives. For
		/// example, 330 becomes -30, which is pitched up.
		/// </summary>
		private static float Pitch(Camera cam)
		{
			float x = cam.transform.rotation.eulerAngles.x;
			return x > 180f ? x - 360f : x;
		}

		[QnDTest]
		public IEnumerator PanStopsAtPitchLimit()
		{
			ViewConfig_StandardCamera config = new ViewConfig_StandardCamera();
			config.Name = "Pano";
			config.ShouldGenerateCamera = true;
			CameraControlsConfig controlsConfig = new CameraControlsConfig();
			controlsConfig.DefaultControlMode = CameraControlMode.ManualRotation;
			controlsConfig.ManualRotationPanRateX = 1f;
			controlsConfig.ManualRotationPanRateY = 1f;
			controlsConfig.ManualRotationMinYAngle = 60f; // 30 degrees up at most
			controlsConfig.ManualRotationMaxYAngle = 120f; // 30 degrees down at most
			config.AddConfig(controlsConfig);

			viewer = SceneViewerFactory.ViewerForMap(config);
			viewer.ActivateModule();
			viewer.LoadContent();
			for (int frame = 0; frame < 10 && !viewer.ContentLoaded; frame++)
			{
				yield return false;
			}
			Camera cam = viewer.GetPrimaryCam();
			Assert.IsNotNull(cam, "the viewer has no camera");
			Assert.AreEqual(0f, Pitch(cam), 1e-3f);

			// Drag upwards, 36 pixels a frame: 9 degrees of pitch a frame, so the limit is met after 4 frames.
			Vector2 pos = new Vector2(640f, 200f);
			// The Began touch gets a frame of its own, so the moves that follow have a starting
			// point.
			EngineHost.SetTouches(new Touch { fingerId = 0, position = pos, phase = TouchPhase.Began });
			yield return false;
			float lowest = 0f;
			// Eight moves: four reach the limit and four more keep pushing past it. lowest keeps
			// the furthest pitch seen on any frame.
			for (int frame = 0; frame < 8; frame++)
			{
				pos.y += 36f;
				EngineHost.SetTouches(new Touch { fingerId = 0, position = pos, phase = TouchPhase.Moved });
				yield return false;
				lowest = Mathf.Min(lowest, Pitch(cam));
			}
			yield return false;
			Assert.AreEqual(-30f, Pitch(cam), 0.01f, "the camera didn't pitch up to its limit");
			Assert.GreaterOrEqual(lowest, -30.01f, "the camera pitched past its limit");

			// Let go: the pan eases out without passing the limit.
			EngineHost.SetTouches(new Touch { fingerId = 0, position = pos, phase = TouchPhase.Ended });
			for (int frame = 0; frame < 5; frame++)
			{
				yield return false;
				Assert.GreaterOrEqual(Pitch(cam), -30.01f, "the camera pitched past its limit after the pan");
			}

			// A sideways drag turns the camera about the vertical; the pitch holds.
			EngineHost.SetTouches(new Touch { fingerId = 1, position = pos, phase = TouchPhase.Began });
			yield return false;
			float bearing = cam.transform.rotation.eulerAngles.y;
			pos.x -= 64f; // 18 degrees to the right
			EngineHost.SetTouches(new Touch { fingerId = 1, position = pos, phase = TouchPhase.Moved });
			yield return false;
			yield return false;
			// DeltaAngle takes care of wrapping at 360, for example from 350 to 8.
			Assert.AreEqual(18f, Mathf.DeltaAngle(bearing, cam.transform.rotation.eulerAngles.y), 0.5f, "the sideways drag didn't turn the camera");
			Assert.AreEqual(-30f, Pitch(cam), 0.01f);
		}
	}
}
