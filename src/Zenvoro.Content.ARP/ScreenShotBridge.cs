using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using eldalio;
using eldalio.Operations;
using Brilarex.Utils;
using belmevel.Internal;

namespace Zenvoro.Content.ARP
{
	public partial class ScreenShotBridge : MonoBehaviour
	{
		public ScreenShotBehaviour ScreenShotCaptureBhvr;

		/// <summary>
		/// Holds the path of the save in progress; the result handler builds its URLs from it and
		/// then clears it.
		/// </summary>
		private string currentlySavingPath;
		/// <summary>
		/// Non-null while a composite runs; the finish handler resets it, and new requests are
		/// refused until then.
		/// </summary>
		private Coroutine currentCompositeOp;

		public event ShareContentRequestDelegate ShareContentRequestedEvent;
		public event Action PhotoSavedToCameraRollEvent;
		
		private void Update()
		{
			PerformUnityEditorCheck();
		}

		private void Start()
		{
			RegisterListeners();
		}

		private void OnEnable()
		{
			RegisterListeners();
		}

		private void OnDisable()
		{
			UnregisterListeners();
		}
		
		private string GenerateGalleryItemJSON(string forCollection)
		{
			IGalleryItem[] items;
			// A null or empty collection name returns every gallery item.
			if (string.IsNullOrEmpty(forCollection))
			{
				items = BelmevelResources.SharedInstance.GalleryBridge.All();
			}
			else
			{
				items = BelmevelResources.SharedInstance.GalleryBridge.FindGalleryItems(forCollection);
			}

			return GalleryItemJSONBridge.GalleryItemsToJSON(items);
		}
		
		private void OnRemoveGalleryItemEvent(string itemID)
		{
			BelmevelResources.SharedInstance.GalleryBridge.Remove(itemID, true);
		}
		
		private void OnRemoveGalleryItemsEvent(string forCollection)
		{
			BelmevelResources.SharedInstance.GalleryBridge.RemoveAllForCollection(forCollection, true);
		}
		
		private void OnSavePhotoToGalleryEvent(string photoPath, string forCollection)
		{
			IGalleryItem item = null;
			string error = null;

			// Accepts either a file URL or a plain disk path.
			string pathOnDisk = FileURLToPath(photoPath);

			if (string.IsNullOrEmpty(pathOnDisk))
			{
				error = "Invalid path provided.";
			}
			else if(!File.Exists(pathOnDisk))
			{
				error = "Invalid path provided, file does not appear to exist.";
			}
			else
			{
				IGalleryDB bridge = BelmevelResources.SharedInstance.GalleryBridge;
				GalleryItem newObj = new GalleryItem();
				newObj.ID = bridge.GenerateUnusedID();
				newObj.CacheTime = DateTime.UtcNow;
				// A missing collection is stored as an empty string, not null.
				newObj.Collection = (!string.IsNullOrEmpty(forCollection))? forCollection : string.Empty;
				newObj.ItemType = GalleryItemType.Texture;
				newObj.Path = pathOnDisk;

				if (bridge.Save(newObj))
				{
					// Reading the item back by ID confirms the save and gives the stored item that
					// is turned into JSON for the success notice.
					item = bridge.FindGalleryItem(newObj.ID);

					if(item == null)
					{
						error = "Error in saving process.";
					}
				}
				else
				{
					error = "Failed to save item.";
				}
			}

			// Every failure branch sets error, so null here means the item was found.
			if(error != null)
			{
				ARPCoherentControllerManager.SharedInstance.NotifyGallerySaveFailed(photoPath, error);
			}
			else
			{
				ARPCoherentControllerManager.SharedInstance.NotifyGallerySaveSuccess(GalleryItemJSONBridge.GalleryItemToJSON(item));
			}
		}
		
		private void OnCaptureScreenShotRequestEvent()
		{
			Rect captureRect = new Rect(0, 0, Screen.width, Screen.height);
			ScreenShotCaptureBhvr.TakeScreenShotRequest(captureRect);
		}
		
		private void OnScreenshotCaptured(Texture2D texture, string filepath, string error)
		{
			// An empty filepath, as after a failed capture, gives an empty URL.
			string imageUrl = GenerateUrl(filepath);
			if (!string.IsNullOrEmpty(error))
			{
				ARPCoherentControllerManager.SharedInstance.NotifyScreenshotFailed(error);
			}
			else
			{
				ARPCoherentControllerManager.SharedInstance.NotifyScreenshotCaptured(imageUrl);
			}
		}
		
		private void OnSaveGalleryTexToCameraRollRequest(string id)
		{
			IGalleryItem item = BelmevelResources.SharedInstance.GalleryBridge.FindGalleryItem(id);
			// An unknown ID does nothing and sends no notification.
			if (item == null)
				return;
			
			OnSaveScreenShotToCameraRollRequestEvent(item.Path, string.Empty);
		}

		private void OnSaveScreenShotToCameraRollRequestEvent(string atPath, string albumName)
		{
			// Builds the object's hierarchy path, so a child Bridge under Root gives Root/Bridge,
			// and passes it with the name of the result handler below.
			string gameObjectName = string.Empty;
			Transform tr = transform;
			gameObjectName = tr.name;
			while ((tr = tr.parent) != null)
				gameObjectName = tr.name + "/" + gameObjectName;
			atPath = FileURLToPath(atPath);
			currentlySavingPath = atPath;
			ZenvoroSaveToCameraRoll.SaveToCameraRoll(atPath, gameObjectName, "OnScreenshotSavedToGalleryRoll");
		}

		private void OnScreenshotSavedToGalleryRoll(string error)
		{
			Debug.Log("OnScreenshotSavedToGalleryRoll: '" + error + "'");

			if (!string.IsNullOrEmpty(error))
			{
				ARPCoherentControllerManager.SharedInstance.NotifyScreenshotSaveToCameraRollFailed(GenerateUrl(currentlySavingPath), error);
			}
			else
			{
				ARPCoherentControllerManager.SharedInstance.NotifyScreenshotSavedToCameraRoll(GenerateUrl(currentlySavingPath));

				if (PhotoSavedToCameraRollEvent != null)
				{
					PhotoSavedToCameraRollEvent.Invoke();
				}
			}


			currentlySavingPath = null;
		}

		private void OnShareContentRequestEvent(string msg, string url, string photoPath)
		{
			SharerBridgeManager.SharedInstance.Share(msg, url, FileURLToPath(photoPath));

			if(ShareContentRequestedEvent != null)
			{
				ShareContentRequestedEvent(msg, url, photoPath);
			}
		}

		private void OnCompositeScreenShotRequestEvent(string bgPath, string framePath, bool useFrameDimensions)
		{
			Debug.Log("OnCompositeScreenShotRequestEvent: " + bgPath + "\n" + framePath);

			// Only one composite may run at a time; a second request is reported as a failure
			// against its own bgPath.
			if(currentCompositeOp != null)
			{
				ARPCoherentControllerManager.SharedInstance.NotifyTextureCompositeFailure(bgPath, "Already perform composite");
				return;
			}

			//Supporting different temp paths for different devices
			string wMarkPath = string.Format("{0}/composite.png", Application.temporaryCachePath);

			// Every composite writes the same composite.png, so the success URL points at the
			// latest result.
			SimpleOperation op = new SimpleOperation(PerformComposite(bgPath, framePath, wMarkPath, useFrameDimensions));
			op.OperationFinishedEvent += delegate(SimpleOperation completedOp)
			{
				string error = completedOp.Error;
				if (!string.IsNullOrEmpty(error))
				{
					ARPCoherentControllerManager.SharedInstance.NotifyTextureCompositeFailure(bgPath, error);
				}
				else
				{
					ARPCoherentControllerManager.SharedInstance.NotifyTextureCompositeSuccess(bgPath, GenerateUrl(wMarkPath));
				}
				
				currentCompositeOp = null;
			};

			currentCompositeOp = StartCoroutine(op);
		}
		
		private IEnumerator PerformComposite(string bgPath, string framePath, string wMarkPath, bool useFrameDimensions)
		{
			Texture bgTex = null;
			Texture frameTex = null;
			bool bgLoaded = false;
			bool frameLoaded = false;

			// The lookup is stepped by hand and yields once per step, so a file load spreads over
			// frames inside this coroutine.
			IEnumerator lookupEnum = FindTex(bgPath, delegate(Texture t, bool loaded) { bgTex = t; bgLoaded = loaded; });
			while(lookupEnum.MoveNext())
			{
				yield return false;
			}

			// Failures are signalled by throwing; a frame failure first destroys any background
			// texture this request loaded.
			if (bgTex == null)
			{
				throw new Exception("Failed to find original texture");
			}

			lookupEnum = FindTex(framePath, delegate(Texture t, bool loaded) { frameTex = t; frameLoaded = loaded; });
			while (lookupEnum.MoveNext())
			{
				yield return false;
			}

			if (frameTex == null)
			{
				if (bgLoaded) DestroyImmediate(bgTex);
				throw new Exception("Failed to find frame texture");
			}


			Texture2D composited;
			if (useFrameDimensions)
			{
				// With useFrameDimensions the frame's width is passed to ApplyFrame; otherwise
				// ApplyFrame uses its own sizing.
				composited = TextureCompositor.ApplyFrame(bgTex, frameTex, frameTex.width);
			}
			else
			{
				composited = TextureCompositor.ApplyFrame(bgTex, frameTex);
			}

			// the textures loaded from files are this request's own; those found in the scene stay
			if (bgLoaded) DestroyImmediate(bgTex);
			if (frameLoaded) DestroyImmediate(frameTex);

			if(composited == null)
			{
				throw new Exception("Failed to write texture");
			}

			try
			{
				File.WriteAllBytes(wMarkPath, composited.EncodeToPNG());
			}
			catch (Exception e)
			{
				throw new Exception("Failed to write texture: " + e.Message);
			}
			finally
			{
				// The composite is destroyed whether or not the write succeeded, since only the
				// PNG on disk is needed afterwards.
				DestroyImmediate(composited);
			}
		}

		private string GenerateUrl(string fromPath) 
		{
			if(string.IsNullOrEmpty(fromPath))
			{
				return string.Empty;
			}

			return "file://" + Uri.EscapeUriString(fromPath);
		}

		private string FileURLToPath(string url)
		{
			if (url != null && url.StartsWith("file://"))
			{
				url = Uri.UnescapeDataString(url.Substring(7));
			}

			return url;
		}

		private IEnumerator FindTex(string texNameOrPath, Action<Texture, bool> cb)
		{
			if (string.IsNullOrEmpty(texNameOrPath)) { yield break; }
			if (cb == null) { yield break; }

			// Scene textures whose name equals the argument are reported with loaded false, so the
			// caller must not destroy them; each match calls cb, so the last match wins.
			Texture[] textures = FindObjectsOfType<Texture>();
			for (int i = 0; i < textures.Length; i++)
			{
				if (textures[i].name == texNameOrPath)
					cb(textures[i], false);
			}

			string tmpPath = FileURLToPath(texNameOrPath);
			bool fileExists = false;
			try
			{
				// Any exception from the existence check is treated as no file.
				fileExists = File.Exists(tmpPath);
			}
			catch
			{
				// ignored
			}

			if (fileExists)
			{
				Texture2DDownloadOp texDlOp = new Texture2DDownloadOp(GenerateUrl(tmpPath));
				while (!texDlOp.IsDone)
				{
					texDlOp.MoveNext();
					yield return false;
				}

				// A texture loaded from disk is renamed to the requested name and reported with
				// loaded true; it replaces any scene match reported earlier, because the callback
				// overwrites the same variables.
				if (texDlOp.DownloadedObject != null)
				{
					Texture2D ret = texDlOp.DownloadedObject;
					ret.name = texNameOrPath;
					cb(ret, true);
				}
			}
		}

		/// <summary>
		/// The Conditional attribute removes calls to this method outside editor builds; in the
		/// editor, pressing R starts a full-screen capture when editor input is allowed.
		/// </summary>
		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		private void PerformUnityEditorCheck()
		{
			if (!EditorInputToggleBehaviour.EditorInputAllowed) { return; }
			if (Input.GetKeyDown(KeyCode.R))
			{
				OnCaptureScreenShotRequestEvent();
			}
		}

	}
}
