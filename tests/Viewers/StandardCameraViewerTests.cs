using System.Collections;
using System.Collections.Generic;
using belmevel.Internal;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Content.ARP;

namespace Zenvoro.Content
{
	/// <summary>
	/// The standard camera viewer builds its camera from the view config's camera and transform configs
	/// (CameraPanTests drives the controls config's controller).
	/// </summary>
	[QnDTestFixture]
	public class StandardCameraViewerTests
	{
		private SceneViewer viewer;
		private readonly List<float> bearings = new List<float>();

		[QnDSetup]
		public void SetUp()
		{
			MessageManager.SharedInstance.ContentMessageReceivedEvent += OnContentMessage;
		}

		[QnDTearDown]
		public void TearDown()
		{
			MessageManager.SharedInstance.ContentMessageReceivedEvent -= OnContentMessage;
			if (viewer != null)
			{
				Object.DestroyImmediate(viewer.gameObject);
			}
		}

		private void OnContentMessage(object callingObject, string contentName, string categoryName, string methodName, object[] parameters)
		{
			if (contentName == "Gallery" && categoryName == "Viewer" && methodName == "SetBearing")
			{
				bearings.Add((float)parameters[0]);
			}
		}

		[QnDTest]
		public IEnumerator CameraFromViewConfig()
		{
			ViewConfig_StandardCamera config = new ViewConfig_StandardCamera();
			config.Name = "Gallery";
			config.ShouldGenerateCamera = true;
			TransformConfig transformConfig = new TransformConfig();
			transformConfig.Position = new Vector3(1f, 2f, 3f);
			transformConfig.Rotation = Quaternion.Euler(0f, 90f, 0f);
			config.AddConfig(transformConfig);
			CameraConfig cameraConfig = new CameraConfig();
			cameraConfig.FOV = 40f;
			cameraConfig.Depth = 5f;
			cameraConfig.NearClip = 0.5f;
			cameraConfig.FarClip = 200f;
			cameraConfig.BgColor = new Color(0.25f, 0.5f, 0.75f, 1f);
			cameraConfig.AudioListener = false;
			config.AddConfig(cameraConfig);

			viewer = SceneViewerFactory.ViewerForMap(config);
			Assert.IsInstanceOf<SceneViewer_StandardCamera>(viewer);
			viewer.ActivateModule();
			viewer.LoadContent();
			for (int frame = 0; frame < 10 && !viewer.ContentLoaded; frame++)
			{
				yield return false;
			}
			Assert.IsTrue(viewer.ContentLoaded, "the viewer didn't load");
			yield return false;
			yield return false;

			Camera cam = viewer.GetPrimaryCam();
			Assert.IsNotNull(cam, "no camera was made");
			Assert.AreEqual(40f, cam.fieldOfView);
			Assert.AreEqual(5f, cam.depth);
			Assert.AreEqual(0.5f, cam.nearClipPlane);
			Assert.AreEqual(200f, cam.farClipPlane);
			Assert.AreEqual(new Color(0.25f, 0.5f, 0.75f, 1f), cam.backgroundColor);
			Assert.IsNull(cam.GetComponent<AudioListener>(), "an audio listener was added against the config");

			// The camera hangs from the anchor, under the viewer, where the transform config put it.
			Assert.AreSame(viewer.transform, cam.transform.parent.parent);
			Assert.AreEqual(0f, Vector3.Distance(new Vector3(1f, 2f, 3f), cam.transform.position), 1e-4f, "the transform config's position was not kept");
			Assert.AreEqual(0f, Quaternion.Angle(Quaternion.Euler(0f, 90f, 0f), cam.transform.rotation), 1e-3f, "the transform config's rotation was not kept");

			// The page is told the camera's bearing each frame.
			Assert.IsNotEmpty(bearings, "no bearing reached the page");
			Assert.AreEqual(90f, bearings[bearings.Count - 1], 1e-3f);
		}

		private IEnumerator Load(ViewConfig_StandardCamera config)
		{
			viewer = SceneViewerFactory.ViewerForMap(config);
			viewer.ActivateModule();
			viewer.LoadContent();
			for (int frame = 0; frame < 10 && !viewer.ContentLoaded; frame++) yield return false;
			Assert.IsTrue(viewer.ContentLoaded, "the viewer didn't load");
		}

		[QnDTest]
		public IEnumerator WebCamAndModeMessages()
		{
			// A viewer that makes no camera has no control mode or webcam to set.
			ViewConfig_StandardCamera config = new ViewConfig_StandardCamera();
			config.Name = "Lens";
			IEnumerator load = Load(config);
			while (load.MoveNext()) yield return false;
			MessageManager.SharedInstance.SendInteractionRequest(null, "Lens", "Viewer", "SetControlMode", "Gyro");
			MessageManager.SharedInstance.SendInteractionRequest(null, "Lens", "Viewer", "ActivateWebCam", "true");
			Object.DestroyImmediate(viewer.gameObject);

			// With its webcam off at first: a mode message without parameters changes nothing, a webcam one without a value turns it on.
			config.Name = "Webcam";
			config.ShouldGenerateCamera = true;
			WebCamConfig webCamConfig = new WebCamConfig();
			webCamConfig.AutoEnable = false;
			config.AddConfig(webCamConfig);
			load = Load(config);
			while (load.MoveNext()) yield return false;
			CameraController controller = viewer.GetPrimaryCam().GetComponent<CameraController>();
			MessageManager.SharedInstance.SendInteractionRequest(null, "Webcam", "Viewer", "SetControlMode", (object[])null);
			Assert.AreEqual(CameraControlMode.None, controller.ControlMode);
			MessageManager.SharedInstance.SendInteractionRequest(null, "Webcam", "Viewer", "ActivateWebCam", new object[] { null });
			Assert.IsTrue(viewer.gameObject.GetComponentInChildren<WebCamRenderer>(false).enabled, "the webcam stayed off");

			// A renderer made on an active GameObject turns its camera on.
			GameObject backdrop = new GameObject("Backdrop", typeof(Camera));
			backdrop.GetComponent<Camera>().enabled = false;
			WebCamRenderer.Create(backdrop, 2);
			bool camOn = backdrop.GetComponent<Camera>().enabled;
			Object.DestroyImmediate(backdrop);
			Assert.IsTrue(camOn, "the webcam's camera stayed off");
		}
	}
}
