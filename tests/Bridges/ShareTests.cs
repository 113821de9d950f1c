using System.Collections;
using System.IO;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// The page shares a message, a URL and a photo: off-device the mock sharer takes them (it logs what it
	/// would share, with the photo as a file on disk), and the bridge raises ShareContentRequestedEvent.
	/// </summary>
	[QnDTestFixture]
	public class ShareTests : ScreenShotFixture
	{
		private TextWriter stderr;
		private StringWriter log;

		[QnDSetup]
		public void CatchStandardError()
		{
			// The mock sharer logs to standard error, so it is caught here and put back after the
			// test.
			stderr = System.Console.Error;
			log = new StringWriter();
			System.Console.SetError(log);
		}

		[QnDTearDown]
		public void RestoreStandardError()
		{
			System.Console.SetError(stderr);
		}

		[QnDTest]
		public IEnumerator ShareReachesTheMockSharer()
		{
			IEnumerator wait = rig.Page.UntilReady();
			while (wait.MoveNext()) yield return false;
			string photo = ScreenShotRig.WritePNG("shared photo.png", 2, 2, (x, y) => new Color32(1, 2, 3, 255));
			// EscapeDataString also escapes '/', so the slashes are put back; only characters such
			// as the space stay escaped.
			string photoUrl = "file://" + System.Uri.EscapeDataString(photo).Replace("%2F", "/");
			string shared = null;
			rig.Bridge.ShareContentRequestedEvent += (msg, url, photoPath) => shared = msg + "|" + url + "|" + photoPath;

			rig.Page.Call("ShareContentRequestEvent \"Look at this\" http://example.org/p " + photoUrl);
			yield return false;
			yield return false;

			Assert.AreEqual("Look at this|http://example.org/p|" + photoUrl, shared);
			// The mock logs the file path unescaped, not the URL.
			StringAssert.Contains("Share: 'Look at this': 'http://example.org/p': '" + photo + "'", log.ToString());
		}
	}
}
