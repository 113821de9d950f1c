using System;
using System.Collections;
using System.IO;
using Coherent.UI.Mobile;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Coherent;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// The page for the bridge tests: a page view joined to ARPCoherentControllerManager, with the page's
	/// side on the Coherent UI stand-in (calls from the page in, the app's calls to the page caught).
	/// </summary>
	public class PageStandIn : IDisposable
	{
		// Files load on other threads, so the waits are in seconds rather than frames.
		private const float TimeLimit = 10f;

		private readonly TextWriter stdout;
		private readonly StringWriter page = new StringWriter();
		private readonly GameObject viewObject;

		public PageStandIn()
		{
			// Everything the app writes to the console is taken as its calls into the page. The
			// old writer is kept first so Dispose can put it back.
			stdout = Console.Out;
			Console.SetOut(page);

			viewObject = new GameObject("PageStandIn-View");
			viewObject.AddComponent<Camera>();
			CoherentUIView view = viewObject.AddComponent<CoherentUIView>();
			view.Page = "about:blank";
			ARPCoherentControllerManager.SetCoherentBridge(CoherentBridgeManager.BridgeFor(view));
		}

		// The app's calls into the page so far, one a line.
		public string Calls
		{
			// Carriage returns are stripped so that splitting on '\n' gives clean lines on any
			// platform.
			get { return page.ToString().Replace("\r", ""); }
		}

		public IEnumerator UntilReady()
		{
			float end = Time.realtimeSinceStartup + TimeLimit;
			// A timeout ends the loop quietly; the assert below is what reports it.
			while (Time.realtimeSinceStartup < end && !ARPCoherentControllerManager.SharedInstance.DocumentReady)
			{
				yield return false;
			}
			Assert.True(ARPCoherentControllerManager.SharedInstance.DocumentReady, "The page never became ready.");
		}

		// Waits until the page has been called with a line that starts so (after the first 'from' characters
		// of Calls); gives that line.
		public IEnumerator UntilCalled(string start, Action<string> found, int from = 0)
		{
			float end = Time.realtimeSinceStartup + TimeLimit;
			while (Time.realtimeSinceStartup < end)
			{
				// from is a character offset into Calls. Calls only grows, so a length taken
				// earlier is always a valid offset.
				foreach (string line in Calls.Substring(from).Split('\n'))
				{
					if (line.StartsWith(start, StringComparison.Ordinal))
					{
						found(line);
						yield break;
					}
				}
				yield return false;
			}
			// The failure lists every call so far, so a wrong or misspelt answer can be seen.
			Assert.Fail("The page was never called with '" + start + "'. Its calls:\n" + Calls);
		}

		public void Call(string line)
		{
			PageHost.CallFromPage(line);
		}

		public void Dispose()
		{
			Console.SetOut(stdout);
			UnityEngine.Object.Destroy(viewObject);
		}
	}
}
