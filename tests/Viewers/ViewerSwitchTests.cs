using System.Collections;
using System.Collections.Generic;
using belmevel.Internal;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// The viewer manager switches to the viewer each view config asks for: a new viewer replaces the current
	/// one, which is destroyed with its camera; a config that allows it reuses the current viewer; a reset
	/// goes back to the empty viewer. The page hears of each step as a Viewer message, and of the viewers' states
	/// as a list whose JSON is made again when a state is added.
	/// </summary>
	[QnDTestFixture]
	public class ViewerSwitchTests
	{
		private GameObject managerGO;
		private readonly List<string> events = new List<string>();
		private readonly List<string> pageMessages = new List<string>();

		[QnDSetup]
		public void SetUp()
		{
			// MessageManager is shared; the handler is removed in TearDown so later tests don't
			// keep adding to this fixture's lists.
			MessageManager.SharedInstance.ContentMessageReceivedEvent += OnContentMessage;
		}

		[QnDTearDown]
		public void TearDown()
		{
			MessageManager.SharedInstance.ContentMessageReceivedEvent -= OnContentMessage;
			if (managerGO != null)
			{
				// DestroyImmediate, so the manager and its viewers are gone before the next test
				// instead of at frame end.
				Object.DestroyImmediate(managerGO);
			}
		}

		private void OnContentMessage(object callingObject, string contentName, string categoryName, string methodName, object[] parameters)
		{
			// SetBearing is left out, so the list holds only the viewers' steps the test expects.
			if (categoryName == "Viewer" && methodName != "SetBearing")
			{
				pageMessages.Add(methodName + " " + contentName);
			}
		}

		/// <summary>
		/// canReuse lets the manager reload the current viewer with this config instead of making a
		/// new one.
		/// </summary>
		private static ViewConfig_StandardCamera CameraConfig(string name, float fov, bool canReuse)
		{
			ViewConfig_StandardCamera config = new ViewConfig_StandardCamera();
			config.Name = name;
			config.ShouldGenerateCamera = true;
			config.CanReuseViewer = canReuse;
			CameraConfig cameraConfig = new CameraConfig();
			cameraConfig.FOV = fov;
			config.AddConfig(cameraConfig);
			return config;
		}

		[QnDTest]
		public IEnumerator SwitchViewers()
		{
			managerGO = new GameObject("Viewers");
			SceneViewerManager manager = managerGO.AddComponent<SceneViewerManager>();
			// This handler passes the manager's steps to the page as Viewer messages; the
			// pageMessages check depends on it.
			managerGO.AddComponent<ARPSceneViewerEventHandlerBehaviour>();
			manager.ViewerCreatedEvent += (viewer, independent) => events.Add("Created " + viewer.Config.Name);
			// newViewer is false when the current viewer was reloaded rather than replaced.
			manager.ViewerSwitchedEvent += (viewer, newViewer) => events.Add((newViewer ? "Switched " : "Reused ") + viewer.Config.Name);
			manager.ViewerWillDestroyEvent += (viewer, independent) => events.Add("WillDestroy " + viewer.Config.Name);
			manager.ViewerDestroyedEvent += (viewer, independent) => events.Add("Destroyed " + viewer.Config.Name);

			// The first viewer: a standard camera.
			Assert.IsTrue(manager.SwitchAndLoadViewer(CameraConfig("Room", 50f, false)));
			for (int frame = 0; frame < 20 && manager.IsSwitchingViewer; frame++)
			{
				yield return false;
			}
			Assert.IsFalse(manager.IsSwitchingViewer, "the switch didn't end");
			ISceneViewer room = manager.CurrentViewer;
			Assert.IsInstanceOf<ISceneViewer_StandardCamera>(room);

			// A config that may reuse it reloads the same viewer with its own camera.
			Assert.IsTrue(manager.SwitchAndLoadViewer(CameraConfig("Hall", 70f, true)));
			for (int frame = 0; frame < 20 && manager.IsSwitchingViewer; frame++)
			{
				yield return false;
			}
			Assert.IsFalse(manager.IsSwitchingViewer, "the switch didn't end");
			Assert.AreSame(room, manager.CurrentViewer, "the viewer was not reused");
			Assert.AreEqual("Hall", manager.CurrentViewer.Config.Name);
			// 70 rather than Room's 50 shows Hall's camera config reached the reused viewer.
			Assert.AreEqual(70f, manager.CurrentViewer.GetPrimaryCam().fieldOfView);

			// Resetting to the empty viewer replaces it, and the standard viewer goes with its camera.
			Camera hallCam = manager.CurrentViewer.GetPrimaryCam();
			Assert.IsTrue(manager.ResetViewers(new DummyViewConfig("Empty", ViewType.Empty)));
			for (int frame = 0; frame < 20 && manager.IsSwitchingViewer; frame++)
			{
				yield return false;
			}
			Assert.IsFalse(manager.IsSwitchingViewer, "the switch didn't end");
			Assert.IsInstanceOf<ISceneViewer_Empty>(manager.CurrentViewer);
			Assert.IsFalse(manager.CurrentViewer.IsTrackingScene);
			Camera emptyCam = manager.CurrentViewer.GetPrimaryCam();
			// A culling mask of 0 renders nothing.
			Assert.AreEqual(0, emptyCam.cullingMask);
			Assert.AreEqual(999f, emptyCam.depth);
			// room == null compares the interface reference; the cast lets Unity report a
			// destroyed viewer as null.
			Assert.IsTrue(room == null || ((SceneViewer)room) == null, "the standard viewer was not destroyed");
			// Unity's equality on Camera reports a destroyed camera as null.
			Assert.IsTrue(hallCam == null, "the standard viewer's camera was left behind");

			// Empty is created and switched to before Hall is destroyed; the reuse gives no
			// Created or Destroyed step.
			CollectionAssert.AreEqual(new string[] {
				"Created Room", "Switched Room",
				"Reused Hall",
				"Created Empty", "Switched Empty", "WillDestroy Hall", "Destroyed Hall"
			}, events);
			// On reuse Room is unloaded before Hall loads into the same viewer.
			CollectionAssert.AreEqual(new string[] {
				"Created Room", "Loaded Room",
				"Unloaded Room", "Loaded Hall",
				"Created Empty", "Loaded Empty", "Unloaded Hall", "WillDestroy Hall", "Destroyed Hall"
			}, pageMessages, "the page didn't hear of the viewers' steps");
		}

		[QnDTest]
		public void ViewerStatesListAnAddedState()
		{
			// A state whose JSON is made, added after the list's JSON was made, is in the list's next JSON.
			JSONStringGeneratorCollection<ViewerState> states = new JSONStringGeneratorCollection<ViewerState>();
			ViewerState hall = new ViewerState();
			hall.Name = "Hall";
			// Hall's own JSON is made before it joins the list.
			hall.GetJSONString();
			// The list's JSON is made while empty, so adding Hall has to mark it out of date.
			Assert.AreEqual("[]", states.GetJSONString());
			states.Add(hall);
			Assert.IsTrue(states.JSONStringUpdated);
			Assert.AreEqual("[{\"Name\":\"Hall\"}]", states.GetJSONString());
		}
	}
}
