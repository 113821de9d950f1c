using System.Collections;
using System.Collections.Generic;
using belmevel.Internal;
using eldalio.Modules;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Content.ARP;

namespace Zenvoro.Content
{
	/// <summary>
	/// The standard camera viewer builds its camera from the view config's camera and transform configs
	/// (CameraPanTests drives the controls config's controller); deactivated while it initialises or loads, it ends uninitialised.
	/// </summary>
	[QnDTestFixture]
	public class StandardCameraViewerTests
	{
		private SceneViewer viewer;
		/// <summary>
		/// Only bearings sent to "Gallery" are collected; see OnContentMessage.
		/// </summary>
		private readonly List<float> bearings = new List<float>();

		[QnDSetup]
		public void SetUp()
		{
			// MessageManager.SharedInstance outlives the fixture, so the handler added here is
			// taken off in TearDown.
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
				// The cast throws unless the first parameter is a boxed float.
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
			// Two more frames let the per-frame bearing message go out after the load.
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
			// 90 is the y angle of the transform config's rotation, Euler(0, 90, 0).
			Assert.AreEqual(90f, bearings[bearings.Count - 1], 1e-3f);
		}

		private IEnumerator Load(ViewConfig_StandardCamera config)
		{
			viewer = SceneViewerFactory.ViewerForMap(config);
			viewer.ActivateModule();
			viewer.LoadContent();
			// Loading gets up to ten frames, and then the viewer must have loaded.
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
			// These go to a viewer without a camera. The test only needs them not to throw.
			MessageManager.SharedInstance.SendInteractionRequest(null, "Lens", "Viewer", "SetControlMode", "Gyro");
			MessageManager.SharedInstance.SendInteractionRequest(null, "Lens", "Viewer", "ActivateWebCam", "true");
			// The config object is reused below, so the "Lens" viewer is destroyed at once, before
			// the next one is made from that config.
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
			// The cast passes a null parameter array, meaning no parameters at all. At 736, the
			// array holds one null value instead.
			MessageManager.SharedInstance.SendInteractionRequest(null, "Webcam", "Viewer", "SetControlMode", (object[])null);
			Assert.AreEqual(CameraControlMode.None, controller.ControlMode);
			MessageManager.SharedInstance.SendInteractionRequest(null, "Webcam", "Viewer", "ActivateWebCam", new object[] { null });
			// With false, only an active renderer is found, and enabled must also be true.
			Assert.IsTrue(viewer.gameObject.GetComponentInChildren<WebCamRenderer>(false).enabled, "the webcam stayed off");

			// A renderer made on an active GameObject turns its camera on.
			GameObject backdrop = new GameObject("Backdrop", typeof(Camera));
			backdrop.GetComponent<Camera>().enabled = false;
			WebCamRenderer.Create(backdrop, 2);
			bool camOn = backdrop.GetComponent<Camera>().enabled;
			Object.DestroyImmediate(backdrop);
			Assert.IsTrue(camOn, "the webcam's camera stayed off");
		}

		// A standard camera viewer whose init, uninit, load and unload take some frames, as a device's may.
		private class SlowViewer : SceneViewer_StandardCamera
		{
			/// <summary>
			/// These are public so the test can switch which of init and uninit is the slow one
			/// between phases.
			/// </summary>
			public int InitFrames = 10, UninitFrames = 1;

			protected override IEnumerator InitOperation(LoaderModuleProgressCB progressCB) { return Frames(base.InitOperation(progressCB), InitFrames); }
			protected override IEnumerator UninitOperation(LoaderModuleProgressCB progressCB) { return Frames(base.UninitOperation(progressCB), UninitFrames); }
			protected override IEnumerator LoadOperation(LoaderModuleProgressCB progressCB) { return Frames(base.LoadOperation(progressCB), 10); }
			protected override IEnumerator UnloadOperation(LoaderModuleProgressCB progressCB) { return Frames(base.UnloadOperation(progressCB), 5); }

			private static IEnumerator Frames(IEnumerator op, int count)
			{
				for (int frame = 0; frame < count; frame++) yield return false;
			}
		}

		[QnDTest]
		public IEnumerator DeactivatedDuringInitOrLoadEndsUninitialised()
		{
			// The viewer is added directly rather than through the factory, so it is a SlowViewer.
			SlowViewer slow = new GameObject("SlowViewer").AddComponent<SlowViewer>();
			viewer = slow;
			slow.SetViewConfig(new ViewConfig_StandardCamera());

			// deactivated while it initialises, the init stops; activated while it uninitialises, the uninit stops
			slow.ActivateModule();
			// Deactivating one frame into the ten-frame init falls inside it.
			yield return false;
			slow.DeactivateModule();
			// Every wait is capped at 40 frames, so a state that never ends fails the assert
			// instead of hanging.
			for (int frame = 0; frame < 40 && (slow.IsInitialising || slow.IsUninitialising); frame++) yield return false;
			Assert.IsTrue(slow.IsUninitialised, "the init ended after the uninit");
			// Init is made short and uninit long, so the next deactivate lands inside the uninit.
			slow.InitFrames = 1;
			slow.UninitFrames = 10;
			slow.ActivateModule();
			for (int frame = 0; frame < 40 && slow.IsInitialising; frame++) yield return false;
			slow.DeactivateModule();
			// Reactivating one frame into the ten-frame uninit falls inside it.
			yield return false;
			slow.ActivateModule();
			for (int frame = 0; frame < 40 && (slow.IsInitialising || slow.IsUninitialising); frame++) yield return false;
			Assert.IsTrue(slow.IsInitialised, "the uninit ended after the init");

			// deactivated while its content loads, the content is unloaded once loaded
			slow.LoadContent();
			// Deactivating one frame into the ten-frame load falls inside it.
			yield return false;
			slow.DeactivateModule();
			for (int frame = 0; frame < 40 && (slow.IsLoadingContent || slow.IsUninitialising); frame++) yield return false;
			Assert.IsTrue(slow.ContentUnloaded && slow.IsUninitialised, "the load ended after the unload");

			// deactivated while its content unloads, that unload is the one waited for
			int unloads = 0;
			// This counts the unloads that start. The handler stays attached until TearDown
			// destroys the viewer.
			slow.ModuleWillUnloadContentEvent += module => unloads++;
			slow.ActivateModule();
			slow.LoadContent();
			for (int frame = 0; frame < 40 && (slow.IsInitialising || slow.IsLoadingContent); frame++) yield return false;
			slow.UnloadContent();
			// Deactivating one frame into the five-frame unload falls inside it. Exactly one
			// unload must follow.
			yield return false;
			slow.DeactivateModule();
			for (int frame = 0; frame < 40 && slow.IsUninitialising; frame++) yield return false;
			Assert.AreEqual(1, unloads, "the unload under way was dropped and another made");
		}
	}
}
