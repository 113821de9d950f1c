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
	/// A standard viewer with a Cardboard VR camera: the page's VRController/SetVREnabled turns stereo and head
	/// tracking off and on again; unloading the viewer removes the Cardboard SDK and gives back the frame rate.
	/// </summary>
	[QnDTestFixture]
	public class VRCamTests
	{
		private SceneViewer viewer;
		private int savedFrameRate;
		private readonly List<string> controllerEvents = new List<string>();

		[QnDSetup]
		public void SetUp()
		{
			savedFrameRate = Application.targetFrameRate;
		}

		[QnDTearDown]
		public void TearDown()
		{
			Application.targetFrameRate = savedFrameRate;
			if (viewer != null)
			{
				Object.DestroyImmediate(viewer.gameObject);
			}
			GameObject sdk = GameObject.Find("ZenvoroCardboardSDK");
			if (sdk != null)
			{
				Object.DestroyImmediate(sdk);
			}
		}

		[QnDTest]
		public IEnumerator SetVREnabledOffAndOn()
		{
			Application.targetFrameRate = 45;
			ViewConfig_StandardCamera config = new ViewConfig_StandardCamera();
			config.Name = "Headset";
			config.ShouldGenerateCamera = true;
			VRCamConfig vrConfig = new VRCamConfig();
			vrConfig.SDKs = new string[] { "cardboard" };
			vrConfig.StereoAsDefault = true;
			config.AddConfig(vrConfig);
			CameraControlsConfig controlsConfig = new CameraControlsConfig();
			controlsConfig.DefaultControlMode = CameraControlMode.ManualRotation;
			config.AddConfig(controlsConfig);

			viewer = SceneViewerFactory.ViewerForMap(config);
			viewer.OnControllerEvent += (v, category, eventName, parameters) =>
				controllerEvents.Add(category + "/" + eventName + (parameters.Length > 0 ? " " + parameters[0] : ""));
			viewer.ActivateModule();
			viewer.LoadContent();
			for (int frame = 0; frame < 10 && !viewer.ContentLoaded; frame++)
			{
				yield return false;
			}
			Assert.IsTrue(viewer.ContentLoaded, "the viewer didn't load");

			// The camera is the Cardboard head's, in stereo, turned by the head rather than by touch.
			GvrViewer gvrViewer = Object.FindObjectOfType<GvrViewer>();
			Assert.IsNotNull(gvrViewer, "the Cardboard SDK was not set up");
			Camera cam = viewer.GetPrimaryCam();
			GvrHead head = cam.transform.parent.GetComponent<GvrHead>();
			Assert.IsNotNull(head, "the camera is not the Cardboard head's");
			CameraController camController = cam.GetComponent<CameraController>();
			Assert.IsTrue(viewer.HasController("VRController"));
			Assert.AreEqual("cardboard", viewer.GetControllerValue<string>("VRController", "SDKName"));
			Assert.IsTrue(gvrViewer.VRModeEnabled);
			Assert.IsTrue(head.trackRotation);
			Assert.AreEqual(CameraControlMode.None, camController.ControlMode);

			// Off: no stereo, no head tracking, the head straightened.
			head.transform.localRotation = Quaternion.Euler(10f, 20f, 0f);
			MessageManager.SharedInstance.SendInteractionRequest(this, "Headset", "VRController", "SetVREnabled", "false");
			yield return false;
			Assert.IsFalse(gvrViewer.VRModeEnabled, "stereo stayed on");
			Assert.IsFalse(head.trackRotation || head.trackPosition, "head tracking stayed on");
			Assert.IsFalse(viewer.GetControllerValue<bool>("VRController", "StereoEnabled"));
			Assert.AreEqual(Quaternion.identity, head.transform.localRotation);

			// On again.
			MessageManager.SharedInstance.SendInteractionRequest(this, "Headset", "VRController", "SetVREnabled", "true");
			yield return false;
			Assert.IsTrue(gvrViewer.VRModeEnabled, "stereo didn't come back");
			Assert.IsTrue(viewer.GetControllerValue<bool>("VRController", "HeadTrackingEnabled"), "head tracking didn't come back");
			CollectionAssert.AreEqual(new string[] {
				"VRController/StereoModeChanged False", "VRController/HeadTrackingModeChanged False",
				"VRController/StereoModeChanged True", "VRController/HeadTrackingModeChanged True"
			}, controllerEvents);

			// Unloading the viewer removes the SDK and gives back the frame rate it found.
			viewer.DeactivateModule();
			for (int frame = 0; frame < 10 && !viewer.IsUninitialised; frame++)
			{
				yield return false;
			}
			Assert.IsTrue(viewer.IsUninitialised, "the viewer didn't unload");
			Assert.IsTrue(gvrViewer == null, "the Cardboard SDK was left behind");
			Assert.AreEqual(45, Application.targetFrameRate, "the frame rate was not given back");
		}
	}
}
