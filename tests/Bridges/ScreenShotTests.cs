using System.Collections;
using System.IO;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// The page asks for a screenshot: the shutter runs, the screen is written to screenshot.png and the page
	/// gets its URL; then the page has it saved to the camera roll (the plugin's stand-in copies it there).
	/// </summary>
	[QnDTestFixture]
	public class ScreenShotTests : ScreenShotFixture
	{
		[QnDTest]
		public IEnumerator ScreenshotWrittenThenSavedToCameraRoll()
		{
			IEnumerator wait = rig.Page.UntilReady();
			while (wait.MoveNext()) yield return false;
			string screenshot = Application.temporaryCachePath + "/screenshot.png";
			string album = ZenvoroSaveToCameraRoll.AlbumPath;
			// Old files are removed so the checks can't pass on an earlier run's leftovers.
			// File.Delete doesn't throw when the file is absent.
			File.Delete(screenshot);
			if (Directory.Exists(album)) Directory.Delete(album, true);

			rig.Page.Call("CaptureScreenShotRequestEvent");
			string captured = null;
			// The short prefix catches whichever answer comes. A different answer then fails the
			// StartsWith check rather than timing out.
			wait = rig.Page.UntilCalled("NotifyScreenshot", line => captured = line);
			while (wait.MoveNext()) yield return false;

			StringAssert.StartsWith("NotifyScreenshotCaptured ", captured);
			string url = ScreenShotRig.Arguments(captured)[0];
			Assert.AreEqual(screenshot, ScreenShotRig.PathOf(url));
			Texture2D shot = ScreenShotRig.ReadPNG(screenshot);
			Assert.AreEqual(Screen.width, shot.width);
			Assert.AreEqual(Screen.height, shot.height);
			Assert.False(rig.Root.transform.Find("ShutterCam").gameObject.activeSelf, "the shutter camera is off again");

			bool savedEvent = false;
			// Subscribed before the request so the event can't be missed.
			rig.Bridge.PhotoSavedToCameraRollEvent += () => savedEvent = true;
			rig.Page.Call("SaveScreenShotToCameraRollRequestEvent " + url + " Zenvoro");
			string saved = null;
			wait = rig.Page.UntilCalled("NotifyScreenshotSave", line => saved = line);
			while (wait.MoveNext()) yield return false;

			StringAssert.StartsWith("NotifyScreenshotSavedToCameraRoll ", saved);
			Assert.AreEqual(url, ScreenShotRig.Arguments(saved)[0]);
			Assert.True(savedEvent, "PhotoSavedToCameraRollEvent");
			// Byte-equal: the camera roll holds an exact copy of the file.
			CollectionAssert.AreEqual(File.ReadAllBytes(screenshot), File.ReadAllBytes(album + "/screenshot.png"), "the photo in the camera roll");
		}
	}
}
