using System.Collections;
using System.Collections.Generic;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenvoro.Content;
using Zenvoro.Content.ARP;

namespace belmevel.Internal
{
	/// <summary>
	/// A tap on the screen reaches the object under it, by its BoxCollider: the InputManager lets the current
	/// viewer's camera raycast, and the tap goes through the event system's 3D input module, the
	/// ThreeDInputWatcher and the InputWatcher messages.
	/// </summary>
	[QnDTestFixture]
	public class ThreeDInputTests
	{
		private readonly List<GameObject> created = new List<GameObject>();
		private readonly List<object[]> messages = new List<object[]>();

		[QnDSetup]
		public void SetUp()
		{
			MessageManager.SharedInstance.ContentMessageReceivedEvent += OnContentMessage;
		}

		[QnDTearDown]
		public void TearDown()
		{
			MessageManager.SharedInstance.ContentMessageReceivedEvent -= OnContentMessage;
			EngineHost.SetTouches();
			foreach (GameObject go in created)
			{
				Object.DestroyImmediate(go);
			}
		}

		private void OnContentMessage(object callingObject, string contentName, string categoryName, string methodName, object[] parameters)
		{
			if (contentName == "InputWatcher" && categoryName == "InternalInput")
			{
				ThreeDInputWatcher.TouchDownEventArgs downArgs = parameters[0] as ThreeDInputWatcher.TouchDownEventArgs;
				messages.Add(new object[] { methodName, downArgs == null ? null : downArgs.Obj });
			}
		}

		private GameObject Make(string name, params System.Type[] components)
		{
			GameObject go = new GameObject(name, components);
			created.Add(go);
			return go;
		}

		[QnDTest]
		public IEnumerator TapReachesBoxColliderObject()
		{
			SceneViewerManager manager = Make("Viewers", typeof(SceneViewerManager)).GetComponent<SceneViewerManager>();
			Make("InputManager", typeof(InputManager));
			GameObject box = Make("Box", typeof(BoxCollider));
			box.transform.position = new Vector3(0.5f, 0f, 5f);
			box.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
			GameObject other = Make("Behind", typeof(BoxCollider));
			other.transform.position = new Vector3(0f, 0f, 9f);
			Make("EventSystem", typeof(EventSystem), typeof(ThreeDInputModule));
			GameObject watcherGO = Make("Input", typeof(ThreeDInputWatcher), typeof(InputMessageBehaviour));
			ThreeDInputWatcher watcher = watcherGO.GetComponent<ThreeDInputWatcher>();

			bool down = false, up = false;
			int downTouchID = -1;
			GameObject downObj = null, upInitialObj = null;
			Vector3 downPos = Vector3.zero, downNrm = Vector3.zero;
			bool cancelled = true;
			yield return false; // the watcher starts and finds the module; the input manager finds the viewer manager

			ViewConfig_StandardCamera config = new ViewConfig_StandardCamera();
			config.Name = "Stage";
			config.ShouldGenerateCamera = true;
			config.SupportsInput = true;
			Assert.IsTrue(manager.SwitchAndLoadViewer(config));
			for (int frame = 0; frame < 20 && manager.IsSwitchingViewer; frame++)
			{
				yield return false;
			}
			Assert.IsNotNull(manager.CurrentViewer, "the viewer didn't load");

			watcher.TouchDownEvent += (sender, args) => { down = true; downTouchID = args.Touch.TouchID; downObj = args.Obj; downPos = args.WorldPos; downNrm = args.WorldNrm; };
			watcher.TouchUpEvent += (sender, args) => { up = true; upInitialObj = args.InitialObj; cancelled = args.Cancelled; };

			Vector2 centre = new Vector2(Screen.width / 2, Screen.height / 2);
			EngineHost.SetTouches(new Touch { fingerId = 3, position = centre, phase = TouchPhase.Began });
			yield return false;
			EngineHost.SetTouches(new Touch { fingerId = 3, position = centre, phase = TouchPhase.Ended });
			yield return false;
			yield return false;

			Assert.IsTrue(down, "no touch down reached the watcher");
			Assert.AreSame(box, downObj, "the touch went down on the wrong object");
			Assert.AreEqual(3, downTouchID);
			// The ray along the camera's forward meets the box's face turned 30 degrees, in front of its centre.
			Vector3 faceNormal = Quaternion.Euler(0f, 30f, 0f) * new Vector3(0f, 0f, -1f);
			Assert.AreEqual(0f, downPos.x, 1e-3f);
			Assert.AreEqual(0f, downPos.y, 1e-3f);
			Assert.AreEqual(0f, Vector3.Dot(downPos - box.transform.position, faceNormal) - 0.5f, 1e-3f, "the hit is not on the box's face");
			Assert.AreEqual(1f, Vector3.Dot(downNrm, faceNormal), 1e-3f, "the hit normal is not the face's");
			Assert.IsTrue(up, "no touch up reached the watcher");
			Assert.AreSame(box, upInitialObj);
			Assert.IsFalse(cancelled, "the tap was cancelled");

			List<string> names = messages.ConvertAll(m => (string)m[0]);
			Assert.Contains("TouchStarted", names);
			Assert.Contains("TouchFinished", names);
			Assert.AreSame(box, messages.Find(m => (string)m[0] == "TouchStarted")[1], "the page was told of another object");
		}
	}
}
