/*
 * Checks that calls sent from the page reach the handlers the app registered on the shared
 * controller: the URL request, the content instruction and the unlock code callback. Handlers are
 * added just before the calls and removed in finally, so the shared instance keeps none of them
 * for later tests.
 */
using System.Collections;
using eldalio.Tests;
using NUnit.Framework;
using Zenvoro.Coherent;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// The page bridge over the Coherent UI stand-in: the page's calls reach what the app registered
	/// under their names.
	/// </summary>
	[QnDTestFixture]
	public class PageBridgeTests
	{
		private PageStandIn page;

		[QnDSetup]
		public void Setup()
		{
			page = new PageStandIn();
		}

		[QnDTearDown]
		public void TearDown()
		{
			page.Dispose();
		}

		[QnDTest]
		public IEnumerator CallFromThePageReachesItsHandler()
		{
			IEnumerator ready = page.UntilReady();
			while (ready.MoveNext())
			{
				yield return false;
			}

			IARPCoherentController controller = ARPCoherentControllerManager.SharedInstance;
			string openedUrl = null;
			bool? openedExternally = null;
			// The quoted URL reaches the handler as one argument with its space kept, and "true"
			// arrives as the bool.
			OpenUrlRequestDelegate onOpenUrl = (url, external) => { openedUrl = url; openedExternally = external; };
			string instruction = null;
			WebDelegate_ContentInstructionRequest onInstruction = (contentName, category, methodName, parameters) =>
			{
				instruction = contentName + "|" + category + "|" + methodName + "|" + string.Join("|", parameters);
			};
			controller.OpenUrlRequestEvent += onOpenUrl;
			controller.WebBridge.ContentInstructionRequest += onInstruction;
			controller.Callback_GetUnlockCode = () => "CODE 1";
			try
			{
				page.Call("OpenUrlRequestEvent \"http://example.org/a page\" true");
				// The empty quoted content name arrives as an empty string, so the joined result
				// begins with "|".
				page.Call("ContentInstructionRequest \"\" Sync DownloadChannel ch1");
				page.Call("Callback_GetUnlockCode");
				// Two frames pass before the handlers are removed, so the calls are taken in
				// first.
				yield return false;
				yield return false;
			}
			finally
			{
				controller.OpenUrlRequestEvent -= onOpenUrl;
				controller.WebBridge.ContentInstructionRequest -= onInstruction;
				controller.Callback_GetUnlockCode = null;
			}

			Assert.That(openedUrl, Is.EqualTo("http://example.org/a page"));
			Assert.That(openedExternally, Is.EqualTo(true));
			Assert.That(instruction, Is.EqualTo("|Sync|DownloadChannel|ch1"));
			// The callback's return value goes back to the page and shows up in its call log.
			StringAssert.Contains("Callback_GetUnlockCode answered \"CODE 1\"", page.Calls);
		}
	}
}
