/*
 * Shows a pano from a test folder, then drives its viewer through pano requests and checks the
 * camera, the control mode and the VR state. The viewer is caught from the manager's creation
 * event. Hiding the pano must destroy the viewer and the Cardboard objects. A second test creates
 * a Cardboard head under a moved and turned parent and checks that the head takes the parent's
 * pose.
 */
using System.Collections;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Content.ARP;

namespace Zenvoro.Content
{
	/// <summary>
	/// A pano is seen through its own viewer (the app's only way to a VR camera): shown, it gets an independent
	/// standard viewer with a Cardboard VR camera, not in stereo, turned by the gyro; the pano's drag, gyro and VR
	/// requests reach that viewer, and hiding the pano unloads it with the Cardboard SDK.
	/// </summary>
	[QnDTestFixture]
	public class VRCamTests
	{
		[QnDTest]
		public IEnumerator PanoViewerTurnsVROnAndOff()
		{
			SceneViewerManager manager = new GameObject("Viewers").AddComponent<SceneViewerManager>();
			ISceneViewer viewer = null;
			// InteractionRequest does not return the viewer, so it is captured from the creation
			// event.
			manager.ViewerCreatedEvent += (created, independent) => viewer = created;
			// Writes an 8×4 blue PNG that the manifest names as the pano's primary texture.
			ArpTestFolder arp = new ArpTestFolder("panoviewer").Png("pano.png", 8, 4, Color.blue);
			IEnumerator load = arp.Load(arp.Manifest("<ContentConfig Name=\"pano\" ContentType=\"pano\" PrimaryTex=\"pano.png\"/>"));
			while (load.MoveNext()) yield return false;
			Assert.Null(arp.LoadError);
			ARPScenePlayer player = (ARPScenePlayer)arp.Controller;

			Assert.True(player.InteractionRequest("pano", "Pano", "Show"));
			for (int frame = 0; frame < 10 && !viewer.ContentLoaded; frame++) yield return false;
			Assert.IsTrue(viewer.ContentLoaded, "the pano's viewer didn't load");
			Assert.AreEqual("pano", viewer.Config.Name);
			Camera cam = viewer.GetPrimaryCam();
			CameraController camController = cam.GetComponent<CameraController>();
			// Depth 99, so the pano's camera draws over cameras with lower depth.
			Assert.AreEqual(99f, cam.depth);
			Assert.AreEqual(CameraControlMode.Gyro, camController.ControlMode);
			Assert.AreEqual("cardboard", viewer.GetControllerValue<string>("VRController", "SDKName"));
			Assert.IsFalse(viewer.GetControllerValue<bool>("VRController", "StereoEnabled"));

			Assert.True(player.InteractionRequest("pano", "Pano", "SetDragMode"));
			Assert.AreEqual(CameraControlMode.ManualRotation, camController.ControlMode);
			Assert.True(player.InteractionRequest("pano", "Pano", "SetVRModeState", "true"));
			Assert.IsTrue(viewer.GetControllerValue<bool>("VRController", "StereoEnabled"));
			// The GvrViewer object exists while the VR viewer is up; it is checked again after
			// Hide.
			Assert.IsTrue(Object.FindObjectOfType<GvrViewer>().VRModeEnabled);
			Assert.True(player.InteractionRequest("pano", "Pano", "SetVRModeState", "false"));
			Assert.IsFalse(viewer.GetControllerValue<bool>("VRController", "StereoEnabled"));
			Assert.True(player.InteractionRequest("pano", "Pano", "SetGyroMode"));
			Assert.AreEqual(CameraControlMode.Gyro, camController.ControlMode);

			Assert.True(player.InteractionRequest("pano", "Pano", "Hide"));
			// The cast to Object makes the comparison use Unity's overloaded equality, so a
			// destroyed viewer compares as null; the bare interface reference would not.
			for (int frame = 0; frame < 10 && (Object)viewer != null; frame++) yield return false;
			Assert.IsTrue((Object)viewer == null, "the pano's viewer stayed");
			Assert.IsNull(Object.FindObjectOfType<GvrViewer>(), "the Cardboard SDK was left behind");

			// The test folder is unloaded before the manager is destroyed.
			IEnumerator unload = arp.Unload();
			while (unload.MoveNext()) yield return false;
			Object.Destroy(manager.gameObject);
		}

		[QnDTest]
		public void CardboardHeadSitsAtItsParent()
		{
			Transform parent = new GameObject("Rig").transform;
			parent.position = new Vector3(1f, 2f, 3f);
			parent.rotation = Quaternion.Euler(0f, 90f, 0f);
			GameObject head;
			Camera cam;
			Assert.IsTrue(Zenvoro.VR.VRHelper.SharedInstance.CreateSDKGameObject("cardboard", out head, out cam, parent));
			// The pose is read before ResetVRState and the parent's destruction, which may remove
			// the head.
			Vector3 position = head.transform.position;
			Quaternion rotation = head.transform.rotation;
			Zenvoro.VR.VRHelper.SharedInstance.ResetVRState();
			Object.DestroyImmediate(parent.gameObject);
			Assert.AreEqual(0f, Vector3.Distance(new Vector3(1f, 2f, 3f), position), 1e-4f, "the head is away from its parent");
			Assert.AreEqual(0f, Quaternion.Angle(Quaternion.Euler(0f, 90f, 0f), rotation), 1e-3f, "the head is turned from its parent");
		}
	}
}
