using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Rendering;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// The photo objects of the app's second scene, as the editor sets them up: ScreenShotBridge and
	/// ScreenShotBehaviour with their shutter camera ("ShutterCam", off until a shot) and a one-frame
	/// capture anim; with the page beside them.
	/// </summary>
	public class ScreenShotRig : IDisposable
	{
		public readonly PageStandIn Page = new PageStandIn();
		public readonly GameObject Root;
		public readonly ScreenShotBridge Bridge;

		public ScreenShotRig()
		{
			Root = new GameObject("ScreenShots");
			// Root stays inactive while its components are added and wired, so their Awake and
			// OnEnable run only at SetActive(true), with every field set.
			Root.SetActive(false);
			GameObject shutterCam = new GameObject("ShutterCam", typeof(Camera), typeof(CameraEventBroadcaster));
			shutterCam.transform.parent = Root.transform;
			// Off until a shot; ScreenShotTests checks that it is off again afterwards.
			shutterCam.SetActive(false);

			AnimSequenceBehaviour anims = Root.AddComponent<AnimSequenceBehaviour>();
			anims.AnimManifestText = "a 0 0 capture once\n";
			ScreenShotBehaviour shots = Root.AddComponent<ScreenShotBehaviour>();
			shots.ShutterCamGO = shutterCam;
			shots.AnimSequence = anims;
			// Must match the anim name in the manifest text above.
			shots.AnimName_Capture = "capture";
			Bridge = Root.AddComponent<ScreenShotBridge>();
			Bridge.ScreenShotCaptureBhvr = shots;
			Root.SetActive(true);
		}

		// A PNG file made of the pixels given by column and row (rows from the top).
		public static string WritePNG(string name, int width, int height, Func<int, int, Color32> pixelAt)
		{
			Texture2D made = new Texture2D(width, height);
			Color32[] pixels = new Color32[width * height];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					pixels[(height - 1 - y) * width + x] = pixelAt(x, y);
			made.SetPixels32(pixels);
			string path = Application.temporaryCachePath + "/" + name;
			File.WriteAllBytes(path, made.EncodeToPNG());
			return path;
		}

		public static Texture2D ReadPNG(string path)
		{
			// The 2x2 size is only a placeholder; LoadImage resizes the texture to the PNG's size.
			Texture2D read = new Texture2D(2, 2);
			Assert.True(read.LoadImage(File.ReadAllBytes(path)), path + " is a PNG");
			return read;
		}

		// The file that a file URL of the page names.
		public static string PathOf(string fileUrl)
		{
			Assert.True(fileUrl.StartsWith("file://"), fileUrl + " is a file URL");
			// Escapes such as %20 are undone, so a path with a space, as in ShareTests, comes back
			// as it is on disk.
			return Uri.UnescapeDataString(fileUrl.Substring("file://".Length));
		}

		// The arguments of one of the app's calls into the page, as the page reads them (JSON values).
		public static List<string> Arguments(string call)
		{
			List<string> arguments = new List<string>();
			// Everything up to the first space is the call's name. With no space IndexOf gives -1,
			// and the whole line is read as arguments.
			byte[] text = Encoding.UTF8.GetBytes(call.Substring(call.IndexOf(' ') + 1));
			// The arguments follow each other separated by spaces, so more than one top-level JSON
			// value is allowed.
			Utf8JsonReader reader = new Utf8JsonReader(text, new JsonReaderOptions { AllowMultipleValues = true });
			while (reader.Read())
			{
				using (JsonDocument value = JsonDocument.ParseValue(ref reader))
				{
					JsonElement element = value.RootElement;
					// Strings come back without their quotes; other values as raw text, e.g. 7 as
					// "7".
					arguments.Add(element.ValueKind == JsonValueKind.String ? element.GetString() : element.GetRawText());
				}
			}
			return arguments;
		}

		public void Dispose()
		{
			UnityEngine.Object.DestroyImmediate(Root);
			Page.Dispose();
		}
	}

	/// <summary>
	/// For the photo fixtures: a fresh ScreenShotRig for each test, disposed after it.
	/// </summary>
	public abstract class ScreenShotFixture
	{
		protected ScreenShotRig rig;

		[QnDSetup]
		public void SetUpRig()
		{
			rig = new ScreenShotRig();
		}

		[QnDTearDown]
		public void DisposeRig()
		{
			rig.Dispose();
		}
	}
}
