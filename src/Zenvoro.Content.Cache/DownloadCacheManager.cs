/*
 * Tracks the downloads still running, so that a lookup for a URL already being fetched returns
 * that same entry. Finished downloads are pruned on each lookup, start and pump, and from then on
 * are served as already finished entries built from the file cache.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenvoro.Content.Cache
{
	/// <summary>
	/// Downloads URLs into a file cache under temporaryCachePath. Each download steps when its IsDone is asked;
	/// PumpOperations steps them all.
	/// </summary>
	public class DownloadCacheManager : IDownloadCacheManager
	{
		private static DownloadCacheManager sharedInstance;

		private readonly List<DownloadCacheEntry> downloads = new List<DownloadCacheEntry>();
		private readonly IFileCacheManager fileCache;

		public DownloadCacheManager(IFileCacheManager fileCache)
		{
			this.fileCache = fileCache;
		}

		public static DownloadCacheManager SharedInstance
		{
			get
			{
				if (sharedInstance == null)
				{
					// Created on first access and shared from then on. Instances made with the
					// constructor keep their own file cache.
					sharedInstance = new DownloadCacheManager(new FileCacheManager(Application.temporaryCachePath + "/downloadcache"));
				}
				return sharedInstance;
			}
		}

		public bool DeleteCachedUrl(string url)
		{
			return fileCache.RemoveEntry(url);
		}

		public bool DeleteAllCachedUrls()
		{
			return fileCache.RemoveAllEntries();
		}

		// The download under way for the URL, else a finished entry for its cached file, else null.
		public IDownloadCacheEntry LookupUrl(string url)
		{
			// Pruning first means a finished download is never returned from the list; its result
			// is found through the file cache instead.
			downloads.RemoveAll(d => d.Finished);
			DownloadCacheEntry running = downloads.Find(d => d.Url == url);
			if (running != null)
			{
				return running;
			}
			// HasCachedEntry needs the entry's time file, so a file still being cached
			// asynchronously gives null here.
			return fileCache.HasCachedEntry(url) ? new DownloadCacheEntry(new DownloadCacheInstructionMap() { URL = url }, fileCache.GetEntry(url)) : null;
		}

		public IDownloadCacheEntry DownloadUrl(string url)
		{
			return DownloadUrl(url, null);
		}

		public IDownloadCacheEntry DownloadUrl(string url, PrepareWWWDelegate prepareWWWLogic)
		{
			return DownloadUrl(new DownloadCacheInstructionMap() { URL = url, PrepareDownloadLogic = prepareWWWLogic });
		}

		// Starts the request at once.
		public IDownloadCacheEntry DownloadUrl(IDownloadCacheInstructionMap map)
		{
			// Always starts a new request, even if one for the URL is running. Both are listed,
			// and LookupUrl returns the first one found.
			DownloadCacheEntry entry = new DownloadCacheEntry(map, fileCache);
			downloads.RemoveAll(d => d.Finished);
			downloads.Add(entry);
			// The first step sends the request.
			entry.Step();
			return entry;
		}

		public IDownloadCacheEntry DownloadUrlIfNotCached(string url)
		{
			return DownloadUrlIfNotCached(url, null);
		}

		public IDownloadCacheEntry DownloadUrlIfNotCached(string url, PrepareWWWDelegate prepareWWWLogic)
		{
			return DownloadUrlIfNotCached(new DownloadCacheInstructionMap() { URL = url, PrepareDownloadLogic = prepareWWWLogic });
		}

		public IDownloadCacheEntry DownloadUrlIfNotCached(IDownloadCacheInstructionMap map)
		{
			IDownloadCacheEntry found = LookupUrl(map.URL);
			return found ?? DownloadUrl(map);
		}

		public void PumpOperations()
		{
			foreach (DownloadCacheEntry entry in downloads.ToArray())
			{
				// An entry whose IsDone was already read this frame gets an extra step here;
				// stepping a finished entry does nothing.
				entry.Step();
			}
			downloads.RemoveAll(d => d.Finished);
		}
	}
}
