/*
 * Runs the app's start-up inside the test runner and checks what it writes to the page. Setup
 * swaps Console.Out for a StringWriter, records the root objects that already exist, subscribes to
 * the landing-page event and loads the setup scene additively; TearDown undoes each of these
 * steps. Each test first drives Until by hand, one step per frame, until the landing flag is set.
 * It then either checks the order of markers in the captured text or sends calls through
 * PageHost.CallFromPage and waits for their replies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Coherent.UI.Mobile;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenvoro.Player;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// The start as the player makes it: scene 0 built as the player builds it, loaded beside the test
	/// runner, against the content server stand-in that .ci/run starts. What the app says to the page
	/// (standard output) is caught here.
	/// </summary>
	[QnDTestFixture]
	public class StartTests
	{
		/// <summary>
		/// Bound for each Until wait: once 60 seconds have passed, polling stops and the assertion
		/// fails with the captured text.
		/// </summary>
		private static readonly TimeSpan TimeLimit = TimeSpan.FromSeconds(60);

		/// <summary>
		/// Console.Out as it was before Setup, put back in TearDown so later fixtures write to the
		/// real output again.
		/// </summary>
		private TextWriter stdout;
		/// <summary>
		/// Receives everything written to Console.Out while the test runs; Page reads it back.
		/// </summary>
		private StringWriter page;
		/// <summary>
		/// Roots present before Setup; TearDown destroys only roots missing from this set, so the
		/// runner's own objects survive.
		/// </summary>
		private HashSet<GameObject> rootsBefore;
		/// <summary>
		/// Set by OnLandingPageLoaded; each test waits for it before doing anything else.
		/// </summary>
		private bool landingLoaded;

		[QnDSetup]
		public void Setup()
		{
			stdout = Console.Out;
			page = new StringWriter();
			Console.SetOut(page);
			rootsBefore = new HashSet<GameObject>(UnityEngine.Object.FindObjectsOfType<GameObject>());
			// The event is on a shared instance, so the handler must be removed in TearDown or it
			// would keep setting this fixture's flag.
			ARPCoherentControllerManager.SharedInstance.LandingPageLoadedEvent += OnLandingPageLoaded;

			Scenes.Register();
			// Additive loading keeps the runner's scene; Scenes.Register is called first so the
			// scene can be found by name.
			SceneManager.LoadScene(Scenes.SetupSceneName, LoadSceneMode.Additive);
		}

		[QnDTearDown]
		public void TearDown()
		{
			ARPCoherentControllerManager.SharedInstance.LandingPageLoadedEvent -= OnLandingPageLoaded;
			Console.SetOut(stdout);
			foreach (GameObject gameObject in UnityEngine.Object.FindObjectsOfType<GameObject>())
			{
				// Only parentless objects are destroyed, because children go with their roots.
				if (gameObject.transform.parent == null && !rootsBefore.Contains(gameObject))
				{
					UnityEngine.Object.Destroy(gameObject);
				}
			}
		}

		private void OnLandingPageLoaded()
		{
			landingLoaded = true;
		}

		private string Page
		{
			// Carriage returns are removed so markers ending in "\n" match whatever line endings
			// the app writes.
			get { return page.ToString().Replace("\r", ""); }
		}

		/// <summary>
		/// Checks done once per step and yields between checks. The final Assert calls done again,
		/// so a condition that comes true right at the deadline still passes.
		/// </summary>
		private IEnumerator Until(Func<bool> done, string what)
		{
			DateTime end = DateTime.UtcNow + TimeLimit;
			while (!done() && DateTime.UtcNow < end)
			{
				yield return false;
			}
			Assert.True(done(), what + ". The page got:\n" + Page);
		}

		[QnDTest]
		public IEnumerator LandingPageIsSetAfterThePageRefresh()
		{
			// The nested enumerator is stepped by hand: each MoveNext makes one check, and yield
			// return false gives the frame back.
			IEnumerator wait = Until(() => landingLoaded, "The landing page was never loaded");
			while (wait.MoveNext())
			{
				yield return false;
			}

			string text = Page;
			int refreshStarted = text.IndexOf("NotifyPageRequestProcessStarted\n");
			int refreshDone = text.IndexOf("NotifyPageRequestProcessSuccess ");
			int landingSet = text.IndexOf("/data/pages/landing/");
			Assert.That(refreshStarted, Is.GreaterThanOrEqualTo(0), text);
			// Three markers must appear in this order: refresh started, refresh succeeded, landing
			// path.
			Assert.That(refreshDone, Is.GreaterThan(refreshStarted), text);
			Assert.That(landingSet, Is.GreaterThan(refreshDone), text);
			// LastIndexOf finds the newline before the landing path, so +1 is the start of that
			// line (0 if it is the first line); that line must be a local file load.
			StringAssert.StartsWith("Load \"file://", text.Substring(text.LastIndexOf('\n', landingSet) + 1));
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<AppSequenceBehaviour>(), "Scene 1 was not loaded.");
		}

		[QnDTest]
		public IEnumerator SyncCallsFromThePageComeBack()
		{
			IEnumerator wait = Until(() => landingLoaded, "The landing page was never loaded");
			while (wait.MoveNext())
			{
				yield return false;
			}

			// Clearing the code first makes SAMPLE a change, so NotifyUnlockCodeChanged is
			// expected.
			belmevel.Internal.ARPAuthHelper.SetUnlockCode(string.Empty);
			PageHost.CallFromPage("ContentInstructionRequest \"\" Sync SetUnlockCode SAMPLE");
			PageHost.CallFromPage("ContentInstructionRequest \"\" Sync RequestChannelList false");
			wait = Until(() => Page.Contains("NotifyChannelListRequestCompleted\n"), "The channel list never came");
			while (wait.MoveNext())
			{
				yield return false;
			}

			string text = Page;
			Assert.That(text.IndexOf("NotifyUnlockCodeChanged \"SAMPLE\"\n"), Is.GreaterThanOrEqualTo(0), text);
			Assert.That(text.IndexOf("NotifyChannelListRequestStarted\n"), Is.GreaterThan(text.IndexOf("NotifyUnlockCodeChanged")), text);
			// The quotes in the name are backslash-escaped in the output.
			StringAssert.Contains("\\\"name\\\":\\\"SAMPLE\\\"", text);
		}

		[QnDTest]
		public IEnumerator LegacySyncTakesOneListAndEndsWhenItsDownloadIsCancelled()
		{
			IEnumerator wait = Until(() => landingLoaded, "The landing page was never loaded");
			while (wait.MoveNext())
			{
				yield return false;
			}

			PageHost.CallFromPage("ContentInstructionRequest \"\" Sync SetUnlockCode SAMPLE");
			PageHost.CallFromPage("ContentInstructionRequest \"\" Sync RequestChannelList true");
			// With true, the list request starts a sync that downloads channel.one.
			wait = Until(() => Page.Contains("NotifyChannelDownloadStarted \"channel.one\"\n"), "The sync never started its download");
			while (wait.MoveNext())
			{
				yield return false;
			}

			// Another list while the sync runs is ignored; the sync's download, cancelled before its channel is unpacked, ends it.
			PageHost.CallFromPage("ContentInstructionRequest \"\" Sync RequestChannelList true");
			PageHost.CallFromPage("ContentInstructionRequest \"\" Sync CancelChannelDownload channel.one");
			PageHost.CallFromPage("ContentInstructionRequest \"\" Sync DownloadChannel channel.two");
			PageHost.CallFromPage("ContentInstructionRequest \"\" Sync CancelChannelDownload \"\"");
			// A fixed five frames, not an Until, because the checks that follow are about things
			// that must not happen.
			for (int frame = 0; frame < 5; frame++)
			{
				yield return false;
			}

			string text = Page;
			// Two parts mean the marker appears exactly once, so the second list request during
			// the sync started nothing.
			Assert.That(text.Split("NotifyChannelListRequestStarted\n").Length, Is.EqualTo(2), text);
			StringAssert.Contains("NotifyChannelDownloadStarted \"channel.two\"\n", text);
		}
	}
}
