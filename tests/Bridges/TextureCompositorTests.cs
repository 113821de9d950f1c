using System.IO;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;

namespace Brilarex.Utils
{
	/// <summary>
	/// A frame PNG laid over a photo PNG: the photo fills the frame's shape, centred and cropped, and the
	/// frame's transparent pixels let it through.
	/// </summary>
	[QnDTestFixture]
	public class TextureCompositorTests
	{
		private static readonly Color32 Green = new Color32(0, 255, 0, 255);
		private static readonly Color32 Red = new Color32(255, 0, 0, 255);
		private static readonly Color32 Blue = new Color32(0, 0, 255, 255);
		private static readonly Color32 Yellow = new Color32(255, 255, 0, 255);
		private static readonly Color32 Cyan = new Color32(0, 255, 255, 255);
		private static readonly Color32 Black = new Color32(0, 0, 0, 255);
		private static readonly Color32 None = new Color32(0, 0, 0, 0);

		// Rows from the top; the PNGs are made and read back as files.
		private static Texture2D LoadPNG(string name, int width, int height, System.Func<int, int, Color32> pixelAt)
		{
			Texture2D made = new Texture2D(width, height);
			Color32[] pixels = new Color32[width * height];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					pixels[(height - 1 - y) * width + x] = pixelAt(x, y);
			made.SetPixels32(pixels);
			string path = Application.temporaryCachePath + "/" + name;
			File.WriteAllBytes(path, made.EncodeToPNG());

			Texture2D loaded = new Texture2D(2, 2);
			Assert.True(loaded.LoadImage(File.ReadAllBytes(path)), "PNG " + name + " loads");
			return loaded;
		}

		[QnDTest]
		public void FrameOverPhotoFilledAndCropped()
		{
			// 8x4 photo: black edges, red over yellow on the left, blue over cyan on the right.
			Texture2D photo = LoadPNG("photo.png", 8, 4, (x, y) =>
				x < 2 || x > 5 ? Black : x < 4 ? (y < 2 ? Red : Yellow) : (y < 2 ? Blue : Cyan));
			// 4x4 frame: an opaque green top row, clear elsewhere.
			Texture2D frame = LoadPNG("frame.png", 4, 4, (x, y) => y == 0 ? Green : None);

			Texture2D result = TextureCompositor.ApplyFrame(photo, frame);

			// The frame's shape at the photo's width: 8x8, everything drawn at twice the size.
			Assert.AreEqual(8, result.width);
			Assert.AreEqual(8, result.height);
			Color32[] got = result.GetPixels32();
			for (int y = 0; y < 8; y++)
			{
				for (int x = 0; x < 8; x++)
				{
					Color32 expected = y < 2 ? Green : y < 4 ? (x < 4 ? Red : Blue) : (x < 4 ? Yellow : Cyan);
					Color32 actual = got[(7 - y) * 8 + x];
					Assert.AreEqual(expected.ToString(), actual.ToString(), "pixel " + x + "," + y + " from the top");
				}
			}
		}
	}
}
