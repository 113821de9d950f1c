using System.Collections;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// A choice dialog that the page asks for opens off-device as the mock's dialog; its button's label
	/// and the dialog's tag come back to the page.
	/// </summary>
	[QnDTestFixture]
	public class SystemDialogTests
	{
		private PageStandIn page;

		[QnDSetup]
		public void SetUp()
		{
			page = new PageStandIn();
			// Set up after the page so its answers reach the page's bridge.
			ARPAlertBridgeManager.InitSharedInstance();
		}

		[QnDTearDown]
		public void TearDown()
		{
			page.Dispose();
		}

		[QnDTest]
		public IEnumerator ChoiceDialogAnswersThePage()
		{
			IEnumerator wait = page.UntilReady();
			while (wait.MoveNext()) yield return false;

			// The last argument, 7, is the dialog's tag; it comes back first in the response.
			page.Call("SystemChoiceDialogRequestEvent \"Delete photo\" \"Remove it from the gallery?\" Delete Keep 7");
			yield return false;
			yield return false;
			Assert.NotNull(GameObject.Find("MockDialogGUI"), "the mock's dialog is open");

			EngineHost.ClickButton("Delete");
			string answer = null;
			wait = page.UntilCalled("NotifySystemAlertResponse", line => answer = line);
			while (wait.MoveNext()) yield return false;

			Assert.AreEqual("NotifySystemAlertResponse 7 \"Delete\"", answer);
			// The dialog is gone only a frame after the answer.
			yield return false;
			Assert.Null(GameObject.Find("MockDialogGUI"), "the dialog closes");
		}
	}
}
