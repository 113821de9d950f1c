using System.Collections;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.AR.QCAR;
using Zenvoro.Content.ARP;

namespace Zenvoro.Content
{
	/// <summary>
	/// The AR viewer's start ends in its licence error: Vuforia refuses the key, the switch fails with the
	/// licence error code, and the viewer and its AR camera are gone.
	/// </summary>
	[QnDTestFixture]
	public class VuforiaViewerTests
	{
		private GameObject managerGO;
		private string savedKey;

		[QnDSetup]
		public void SetUp()
		{
			// ApiKey is static, so it is restored in TearDown for the tests that follow.
			savedKey = QCARHelper.ApiKey;
		}

		[QnDTearDown]
		public void TearDown()
		{
			QCARHelper.ApiKey = savedKey;
			if (managerGO != null)
			{
				Object.DestroyImmediate(managerGO);
			}
		}

		[QnDTest]
		public IEnumerator VuforiaViewerEndsInLicenceError()
		{
			// A key Vuforia refuses, so the viewer's start ends in the licence error.
			QCARHelper.ApiKey = "a-key-from-the-content-server";
			managerGO = new GameObject("Viewers");
			SceneViewerManager manager = managerGO.AddComponent<SceneViewerManager>();

			ISceneViewer failedViewer = null;
			ViewerErrorCode? error = null;
			string message = null;
			bool switched = false, destroyed = false;
			manager.ViewerSwitchFailedEvent += (viewer, code, msg) => { failedViewer = viewer; error = code; message = msg; };
			manager.ViewerSwitchedEvent += (viewer, newViewer) => { switched = true; };
			// Only the failed viewer's destruction counts; |= keeps it true once seen.
			manager.ViewerDestroyedEvent += (viewer, independent) => { destroyed |= viewer == failedViewer; };

			ViewConfig_Vuforia config = new ViewConfig_Vuforia();
			config.Name = "Markers";
			Assert.IsTrue(manager.SwitchAndLoadViewer(config), "the switch didn't start");
			// The wait ends on the failed viewer's destruction, the last step asserted.
			for (int frame = 0; frame < 20 && !destroyed; frame++)
			{
				yield return false;
			}

			Assert.AreEqual(ViewerErrorCode.Init_LicenceKeyInvalid, error, "the viewer didn't fail with the licence error");
			StringAssert.Contains("Invalid API key", message);
			Assert.IsInstanceOf<ISceneViewer_Vuforia>(failedViewer);
			Assert.IsFalse(switched, "the failed viewer was switched to");
			Assert.IsNull(manager.CurrentViewer);
			Assert.IsTrue(destroyed, "the failed viewer was not destroyed");
			Assert.IsFalse(QCARHelper.Initialized);
			// The AR camera is looked for a frame later, once the destruction has run.
			yield return false;
			Assert.IsNull(Object.FindObjectOfType<Vuforia.VuforiaBehaviour>(), "the AR camera was left behind");
		}
	}
}
