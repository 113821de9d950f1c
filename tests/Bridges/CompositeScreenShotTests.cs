using System;
using System.Collections;
using System.Collections.Generic;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// The page has a frame PNG laid over a photo PNG: composite.png comes back in the frame's shape at the
	/// photo's width, the photo filling it (centred and cropped) wherever the frame is transparent; the textures
	/// read from the two files go once it is made. Without a frame, the photo alone is drawn at the width asked.
	/// </summary>
	[QnDTestFixture]
	public class CompositeScreenShotTests : ScreenShotFixture
	{
		private static readonly Color32 Green = new Color32(0, 255, 0, 255);
		private static readonly Color32 Red = new Color32(255, 0, 0, 255);
		private static readonly Color32 Blue = new Color32(0, 0, 255, 255);
		private static readonly Color32 Yellow = new Color32(255, 255, 0, 255);
		private static readonly Color32 Cyan = new Color32(0, 255, 255, 255);
		private static readonly Color32 Black = new Color32(0, 0, 0, 255);
		/// <summary>
		/// Fully transparent, so the photo shows through the frame there.
		/// </summary>
		private static readonly Color32 None = new Color32(0, 0, 0, 0);

		[QnDTest]
		public IEnumerator FrameOverPhotoFilledAndCropped()
		{
			IEnumerator wait = rig.Page.UntilReady();
			while (wait.MoveNext()) yield return false;
			// 8x4 photo: black edges, red over yellow on the left, blue over cyan on the right.
			string photo = ScreenShotRig.WritePNG("photo.png", 8, 4, (x, y) =>
				x < 2 || x > 5 ? Black : x < 4 ? (y < 2 ? Red : Yellow) : (y < 2 ? Blue : Cyan));
			// 4x4 frame: an opaque green top row, clear elsewhere.
			string frame = ScreenShotRig.WritePNG("frame.png", 4, 4, (x, y) => y == 0 ? Green : None);

			rig.Page.Call("CompositeScreenShotRequestEvent file://" + photo + " file://" + frame + " false");
			string done = null;
			wait = rig.Page.UntilCalled("NotifyTextureComposite", line => done = line);
			List<Texture> loaded = new List<Texture>();
			while (wait.MoveNext())
			{
				// The textures are gathered every frame while waiting, so one texture may be
				// listed more than once.
				loaded.AddRange(Array.FindAll(Object.FindObjectsOfType<Texture>(), t => t.name == "file://" + photo || t.name == "file://" + frame));
				yield return false;
			}
			// Without this, TrueForAll on an empty list would pass with nothing checked.
			Assert.IsNotEmpty(loaded);
			// A destroyed Unity object compares equal to null, so all null means every texture
			// read from the files was destroyed.
			Assert.IsTrue(loaded.TrueForAll(t => t == null), "the textures loaded from the files are left");

			StringAssert.StartsWith("NotifyTextureCompositeSuccess ", done);
			Assert.AreEqual("file://" + photo, ScreenShotRig.Arguments(done)[0]);
			string composite = ScreenShotRig.PathOf(ScreenShotRig.Arguments(done)[1]);
			Assert.AreEqual(Application.temporaryCachePath + "/composite.png", composite);

			// The frame's shape at the photo's width: 8x8, everything drawn at twice the size.
			Texture2D result = ScreenShotRig.ReadPNG(composite);
			Assert.AreEqual(8, result.width);
			Assert.AreEqual(8, result.height);
			Color32[] got = result.GetPixels32();
			for (int y = 0; y < 8; y++)
			{
				for (int x = 0; x < 8; x++)
				{
					// The 4x4 frame at width 8 is scaled by 2, so its green row covers rows 0-1.
					// The 8x4 photo, scaled by 2 to 16x8 to fill the height, is cropped to its
					// middle columns 4-11. Those come from photo columns 2-5, so the black edges
					// are cut off.
					Color32 expected = y < 2 ? Green : y < 4 ? (x < 4 ? Red : Blue) : (x < 4 ? Yellow : Cyan);
					// GetPixels32 rows run from the bottom, so row y from the top starts at (7 -
					// y) * 8; the top-left pixel is got[56].
					Assert.AreEqual(expected.ToString(), got[(7 - y) * 8 + x].ToString(), "pixel " + x + "," + y + " from the top");
				}
			}
		}

		[QnDTest]
		public void PhotoAloneAtTheWidthAsked()
		{
			// No frame: the 8x4 photo (red left, blue right) drawn whole at the width asked, 4x2.
			Texture2D photo = ScreenShotRig.ReadPNG(ScreenShotRig.WritePNG("photo.png", 8, 4, (x, y) => x < 4 ? Red : Blue));
			Texture2D result = Brilarex.Utils.TextureCompositor.ApplyFrame(photo, null, 4);
			Assert.AreEqual(4, result.width);
			Assert.AreEqual(2, result.height);
			Color32[] got = result.GetPixels32();
			for (int i = 0; i < got.Length; i++)
			{
				// i % 4 is the column. The photo is halved from 8 to 4 wide, so columns 0-1 come
				// from its red left half.
				Assert.AreEqual((i % 4 < 2 ? Red : Blue).ToString(), got[i].ToString(), "pixel " + i);
			}
		}
	}
}
