using System;
using System.Collections;
using System.IO;
using Coherent.UI.Mobile;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Coherent;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// The page bridge over the Coherent UI stand-in: the page's calls reach what the app registered
	/// under their names, and the app's calls reach the page (standard output, caught here).
	/// </summary>
	[QnDTestFixture]
	public class PageBridgeTests
	{
		private const int FrameLimit = 100;

		private TextWriter stdout;
		private StringWriter page;
		private GameObject viewObject;

		[QnDSetup]
		public void Setup()
		{
			stdout = Console.Out;
			page = new StringWriter();
			Console.SetOut(page);

			viewObject = new GameObject("PageBridgeTests-View");
			viewObject.AddComponent<Camera>();
			CoherentUIView view = viewObject.AddComponent<CoherentUIView>();
			view.Page = "about:blank";
			ARPCoherentControllerManager.SetCoherentBridge(CoherentBridgeManager.BridgeFor(view));
		}

		[QnDTearDown]
		public void TearDown()
		{
			Console.SetOut(stdout);
			UnityEngine.Object.Destroy(viewObject);
		}

		private static IEnumerator UntilDocumentReady()
		{
			for (int frame = 0; frame < FrameLimit && !ARPCoherentControllerManager.SharedInstance.DocumentReady; frame++)
			{
				yield return false;
			}
			Assert.True(ARPCoherentControllerManager.SharedInstance.DocumentReady, "The page never became ready.");
		}

		[QnDTest]
		public IEnumerator CallFromThePageReachesItsHandler()
		{
			IEnumerator ready = UntilDocumentReady();
			while (ready.MoveNext())
			{
				yield return false;
			}

			IARPCoherentController controller = ARPCoherentControllerManager.SharedInstance;
			string openedUrl = null;
			bool? openedExternally = null;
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
				PageHost.CallFromPage("OpenUrlRequestEvent \"http://example.org/a page\" true");
				PageHost.CallFromPage("ContentInstructionRequest \"\" Sync DownloadChannel ch1");
				PageHost.CallFromPage("Callback_GetUnlockCode");
				PageHost.CallFromPage("NoSuchCall 1");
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
			StringAssert.Contains("Callback_GetUnlockCode answered \"CODE 1\"", page.ToString());
			StringAssert.Contains("No event or call is registered under the name 'NoSuchCall'.", page.ToString());
		}

		[QnDTest]
		public IEnumerator NotifyCallReachesThePage()
		{
			IEnumerator ready = UntilDocumentReady();
			while (ready.MoveNext())
			{
				yield return false;
			}

			IARPCoherentController controller = ARPCoherentControllerManager.SharedInstance;
			controller.NotifyChannelDownloadProgress("ch 1", 0.5f, 10);
			SyncState syncState = new SyncState();
			syncState.LastLoadedChannelID = "ch1";
			controller.WebBridge.NotifySyncState(syncState);

			StringAssert.Contains("NotifyChannelDownloadProgress \"ch 1\" 0.5 10\n", page.ToString().Replace("\r", ""));
			StringAssert.Contains("NotifySyncState {\"CurrentCacheStateJSON\":null,\"CurrentUnlockCodeState\":null,\"RemoteComparisonStateJSON\":null,\"LastLoadedChannelID\":\"ch1\"}", page.ToString());

			bool landingLoaded = false;
			LandingPageLoadedDelegate onLanding = () => { landingLoaded = true; };
			controller.LandingPageLoadedEvent += onLanding;
			controller.SetLandingPageURL("about:blank#landing");
			for (int frame = 0; frame < FrameLimit && !landingLoaded; frame++)
			{
				yield return false;
			}
			controller.LandingPageLoadedEvent -= onLanding;

			StringAssert.Contains("Load \"about:blank#landing\"", page.ToString());
			Assert.True(landingLoaded, "The landing page was never reported loaded.");
			Assert.True(controller.DocumentReady);
		}
	}
}
