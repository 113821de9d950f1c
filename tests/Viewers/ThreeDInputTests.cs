using System.Collections;
using System.Collections.Generic;
using eldalio.ProcessedInput;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenvoro.Content;
using Zenvoro.Content.ARP;
using Zenvoro.Player;

namespace belmevel.Internal
{
	/// <summary>
	/// The gaze and taps at a BoxCollider reach the page's input state: scene 1 as the player builds it (its
	/// InputManager lets the viewer's camera raycast, its event system's 3D input module takes the touches of the
	/// app's input provider), and the JSMessageBridgeBehaviour that the SetupController makes.
	/// </summary>
	[QnDTestFixture]
	public class ThreeDInputTests
	{
		private PageStandIn page;
		private HashSet<GameObject> rootsBefore;
		private string tapped;

		[QnDSetup]
		public void SetUp()
		{
			// Roots already present are recorded so TearDown destroys only what this test and the
			// scene it loads add.
			rootsBefore = new HashSet<GameObject>(Object.FindObjectsOfType<GameObject>());
			page = new PageStandIn();
			// Made after the snapshot, so TearDown removes it with the scene's roots.
			new GameObject("JSMessageBridgeBehaviour", typeof(JSMessageBridgeBehaviour));
			Scenes.Register();
			// Additive, so the scene the tests run in stays loaded.
			SceneManager.LoadScene(Scenes.MainSceneName, LoadSceneMode.Additive);
		}

		[QnDTearDown]
		public void TearDown()
		{
			// Called with no touches, so no finger is left down for the next test.
			EngineHost.SetTouches();
			page.Dispose();
			foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
			{
				if (go.transform.parent == null && !rootsBefore.Contains(go))
				{
					Object.Destroy(go);
				}
			}
		}

		// A finger down at the point and lifted a frame later; tapped holds the page's calls meanwhile.
		private IEnumerator Tap(float x, float y)
		{
			// Only calls past this offset count, so tapped holds just this tap's calls.
			int from = page.Calls.Length;
			EngineHost.SetTouches(new Touch { position = new Vector2(x, y), phase = TouchPhase.Began });
			// A frame passes between Began and Ended, so the input module sees a press and then a
			// release.
			yield return false;
			EngineHost.SetTouches(new Touch { position = new Vector2(x, y), phase = TouchPhase.Ended });
			yield return false;
			// Extra frames let the release's state reach the page before it is read.
			yield return false;
			yield return false;
			tapped = page.Calls.Substring(from);
		}

		[QnDTest]
		public IEnumerator GazeAndTapNameTheObjectToThePage()
		{
			IEnumerator wait = page.UntilReady();
			while (wait.MoveNext()) yield return false;
			SceneViewerManager manager = Object.FindObjectOfType<SceneViewerManager>();
			ViewConfig_StandardCamera config = new ViewConfig_StandardCamera();
			config.Name = "Stage";
			config.ShouldGenerateCamera = true;
			config.SupportsInput = true;
			Assert.IsTrue(manager.SwitchAndLoadViewer(config));
			// Bounded at 20 frames, so a switch that never ends fails the asserts below instead of
			// hanging.
			for (int frame = 0; frame < 20 && manager.IsSwitchingViewer; frame++) yield return false;
			new GameObject("Box", typeof(BoxCollider)).transform.position = new Vector3(0f, 0f, 5f);
			yield return false;
			yield return false;
			// Only the latest NotifyInputState is checked; earlier ones came before the box
			// existed.
			StringAssert.Contains("\"CurrentLookGO\":\"Box\"", page.Calls.Substring(page.Calls.LastIndexOf("NotifyInputState")));

			wait = Tap(Screen.width / 2, Screen.height / 2);
			while (wait.MoveNext()) yield return false;
			StringAssert.Contains("\"State\":1,\"InitialTouchGO\":\"Box\",\"CurrentTouchGO\":\"Box\"", tapped);
			StringAssert.Contains("\"State\":3,\"InitialTouchGO\":\"Box\",\"CurrentTouchGO\":\"Box\"", tapped);

			ITouch downTouch = null;
			// Subscribed after the first tap, so only the tap on empty space sets downTouch.
			Object.FindObjectOfType<ThreeDInputWatcher>().TouchDownEvent += (watcher, args) => downTouch = args.Touch;
			// Screen coordinates start at the bottom left, so this is near a corner, away from the
			// box the centre tap hit.
			wait = Tap(10f, 10f);
			while (wait.MoveNext()) yield return false;
			StringAssert.Contains("\"State\":3,\"InitialTouchGO\":\"\",\"CurrentTouchGO\":\"\"", tapped, "a tap on empty space names none");
			Assert.IsNotNull(downTouch, "the touch down on empty space came without its touch");
		}
	}
}
