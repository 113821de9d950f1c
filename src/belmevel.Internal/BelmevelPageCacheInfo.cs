/*
 * Holds page metadata (id, version, zip URL, last-modified time, size) and downloads a page's zip
 * when the local copy is missing or stale. BelmevelPageDLOp only builds its coroutine in the
 * constructor. When the coroutine runs, it validates its inputs, asks the page bridge whether a
 * download is needed, then hands an instruction map to the shared DownloadCacheManager and waits.
 * The unpacked folder is checked for default.html, moved into the page store and stamped with a
 * cache time, so a later run with the same last-modified time is skipped.
 */
using Zenvoro.Content.Cache;
using System;
using System.IO;
using eldalio.Operations;
using UnityEngine;

namespace belmevel.Internal
{
	public class BelmevelPageCacheInfo : IBelmevelPageCacheInfo
	{
		public string ID { get; set; }
		public string Version { get; set; }
		public string ZipUrl { get; set; }
		public DateTime? LastModifiedTime { get; set; }
		public int? Size { get; set; }

		/// <summary>
		/// Strings start empty and the time and size start unset, which is also what the JSON
		/// reader leaves for absent fields.
		/// </summary>
		public BelmevelPageCacheInfo()
		{
			ID = string.Empty;
			Version = string.Empty;
			ZipUrl = string.Empty;
			LastModifiedTime = null;
			Size = null;
		}
	}

	public class BelmevelPageDLOp : SimpleOperation<IBelmevelPageDLOp>, IBelmevelPageDLOp
	{
		public string PageID { get; private set; }
		public BelmevelPageBridge PageBridge { get; private set; }
		public IBelmevelPageCacheInfo CacheInfo { get; private set; }
		public bool Skipped { get; private set; }
		
		
		public BelmevelPageDLOp(string pageID, BelmevelPageBridge pageBridge, IBelmevelPageCacheInfo cacheInfo)
		{
			PageID = pageID;
			PageBridge = pageBridge;
			CacheInfo = cacheInfo;
			// Only the iterator is created here, so the argument checks and any exceptions happen
			// on the coroutine's first step, not in the constructor.
			curOp = PerformDownload();
		}
		
		private System.Collections.IEnumerator PerformDownload()
		{
			if (string.IsNullOrEmpty(PageID))
			{
				throw new Exception("No page id provided");
			}
			if (PageBridge == null)
			{
				throw new Exception("No page bridge provided");
			}
			if (CacheInfo == null)
			{
				throw new Exception("No query data provided");
			}
			if (string.IsNullOrEmpty(CacheInfo.ZipUrl))
			{
				throw new Exception("No query data provided");
			}

			if (!RequiresDownload())
			{
				// Skipped tells callers the operation finished without fetching anything because
				// the local copy was current.
				Skipped = true;
				yield break;
			}
			Skipped = false;

			IDownloadCacheEntry dlOp = DownloadCacheManager.SharedInstance.DownloadUrl(GenerateZipMap());

			while (!dlOp.IsDone)
			{
				// Yields once per step until the download cache entry reports done.
				yield return false;
			}

			if (!string.IsNullOrEmpty(dlOp.Error))
			{
				throw new Exception("Failed to download: " + PageID, dlOp.Exception);
			}
		}

		private bool RequiresDownload()
		{
			// A download is needed when the page files or default.html are missing, when the
			// server gives no last-modified time, or when that time is newer than the stored cache
			// time.
			if (!PageBridge.HasPageFiles(PageID))
			{
				return true;
			}

			if (CacheInfo.LastModifiedTime == null)
			{
				return true;
			}

			return !PageBridge.CacheTimeIsUpToDate(PageID, CacheInfo.LastModifiedTime.Value);
		}

		private IDownloadCacheInstructionMap GenerateZipMap()
		{
			DownloadCacheInstructionMap map = new DownloadCacheInstructionMap();
			// The cache entry is removed on failure and after completion; the unpacked files
			// remain in the page store.
			map.RemoveFromCacheIfFail = true;
			map.RemoveFromCacheAfterComplete = true;
			map.URL = CacheInfo.ZipUrl;
            map.PrepareDownloadLogic = Zenvoro.Content.ARP.ARPDownloadHelper.DownloadPreparationLogic;
            // Unpacks into "<temporaryCachePath>/tmp/pageunpack", accepts the folder only if
            // CheckUnpackedDirectoryIsValid passes, then runs PostUnpackLogic on it.
            map.PostDownloadCB = PostCacheUnzipOp.GeneratePostDownloadLogicFactoryFunc(Application.temporaryCachePath + "/tmp/pageunpack", CheckUnpackedDirectoryIsValid, (unpackedDirectory, forEntry, progressCB) => new SimpleOperation(PostUnpackLogic(unpackedDirectory, forEntry, progressCB)), true);

			return map;
		}

		private bool CheckUnpackedDirectoryIsValid(string unpackedDirectory, IDownloadCacheEntry forEntry)
		{
			if (!File.Exists(unpackedDirectory + "/default.html"))
			{
				return false;
			}

			return true;
		}

		private System.Collections.IEnumerator PostUnpackLogic(string unpackedDirectory, IDownloadCacheEntry forEntry, ProgressDelegate progressCB)
		{
			// Passes copy as false for the unpacked folder; a false return aborts with an
			// exception.
			if (!PageBridge.SetPageFiles(PageID, unpackedDirectory, false))
			{
				throw new Exception("Failed to migrate unpacked files for: " + PageID);
			}

			// The server's last-modified time is preferred, so CacheTimeIsUpToDate later matches
			// the same value. The download entry's own cache time is used only when the server
			// gave none.
			if (CacheInfo.LastModifiedTime != null)
			{
				PageBridge.SetPageCacheTimeUTC(PageID, CacheInfo.LastModifiedTime.Value);
			}
			else if (forEntry.CacheTime != null)
			{
				PageBridge.SetPageCacheTimeUTC(PageID, forEntry.CacheTime.Value);
			}

			yield break;
		}
	}
}
