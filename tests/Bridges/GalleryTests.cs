using System.Collections;
using System.IO;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// The page's in-app gallery: photos saved to a collection come back as items with their own copies of the
	/// photos, are listed as JSON, and are removed one at a time or by collection, their copies with them.
	/// </summary>
	[QnDTestFixture]
	public class GalleryTests : ScreenShotFixture
	{
		// Saves the photo to the collection through the page; gives the saved item.
		private IEnumerator Save(string photo, string collection, System.Action<JSONObject> saved)
		{
			int before = rig.Page.Calls.Length;
			rig.Page.Call("SavePhotoToGalleryEvent file://" + photo + " " + collection);
			string call = null;
			IEnumerator wait = rig.Page.UntilCalled("NotifyGallerySave", line => call = line, before);
			while (wait.MoveNext()) yield return false;
			StringAssert.StartsWith("NotifyGallerySaveSuccess ", call);
			saved(new JSONObject(ScreenShotRig.Arguments(call)[0]));
		}

		// The page's list of the collection's items.
		private IEnumerator List(string collection, System.Action<JSONObject> listed)
		{
			int before = rig.Page.Calls.Length;
			rig.Page.Call("Callback_GetGalleryItems " + collection);
			string answer = null;
			IEnumerator wait = rig.Page.UntilCalled("Callback_GetGalleryItems answered", line => answer = line, before);
			while (wait.MoveNext()) yield return false;
			listed(new JSONObject(ScreenShotRig.Arguments(answer.Replace(" answered", ""))[0]));
		}

		[QnDTest]
		public IEnumerator SaveListAndRemove()
		{
			IEnumerator wait = rig.Page.UntilReady();
			while (wait.MoveNext()) yield return false;
			// Two composites, one after the other, at the same path.
			string photo = ScreenShotRig.WritePNG("gallery.png", 2, 2, (x, y) => new Color32(10, 20, 30, 255));
			JSONObject item1 = null, item2 = null, listed = null;
			wait = Save(photo, "trip", item => item1 = item);
			while (wait.MoveNext()) yield return false;
			ScreenShotRig.WritePNG("gallery.png", 2, 2, (x, y) => new Color32(40, 50, 60, 255));
			wait = Save(photo, "trip", item => item2 = item);
			while (wait.MoveNext()) yield return false;

			string first = item1.GetField("path").str, second = item2.GetField("path").str;
			Assert.AreEqual(10, ScreenShotRig.ReadPNG(first).GetPixels32()[0].r, "the first item keeps its own picture");
			Assert.AreEqual(40, ScreenShotRig.ReadPNG(second).GetPixels32()[0].r, "the second item has its own");
			Assert.AreEqual("trip", item1.GetField("collection").str);
			Assert.AreEqual("Texture", item1.GetField("item_type").str);
			Assert.AreNotEqual(item1.GetField("id").str, item2.GetField("id").str, "each item its own id");

			wait = List("trip", items => listed = items);
			while (wait.MoveNext()) yield return false;
			Assert.AreEqual(2, listed.Count);

			rig.Page.Call("RemoveGalleryItemEvent " + item1.GetField("id").str);
			wait = List("trip", items => listed = items);
			while (wait.MoveNext()) yield return false;
			Assert.AreEqual(1, listed.Count);
			Assert.AreEqual(item2.GetField("id").str, listed[0].GetField("id").str);
			Assert.False(File.Exists(first), "the removed item's copy is gone");
			Assert.True(File.Exists(second) && File.Exists(photo), "only the removed item's copy");

			rig.Page.Call("RemoveGalleryItemsEvent trip");
			wait = List("trip", items => listed = items);
			while (wait.MoveNext()) yield return false;
			Assert.AreEqual(0, listed.Count);
			Assert.False(File.Exists(second), "the collection's photos are gone");
		}
	}
}
