/*
 * Wraps the Download iterator in a SimpleOperation and advances it through Step, which is called
 * either by the IsDone getter or by DownloadCacheManager. FullFilePath, CacheTime and UpdatedCache
 * are filled in only as the download reaches its end. Progress is split in halves, transfer then
 * post-download work. When the operation finishes, OnFinished may remove the URL from the file
 * cache according to the map's flags. The web bridge for every entry comes from a single static
 * resolver.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using eldalio.Operations;

namespace Zenvoro.Content.Cache
{
	/// <summary>
	/// One download of DownloadCacheManager: asks for the URL with If-Modified-Since from the cached (or virtual)
	/// copy's time, keeps what comes back in the file cache (a 304 leaves the cache as it is), then runs the map's
	/// post-download logic. It steps each time IsDone is asked, so it goes on without PumpOperations.
	/// </summary>
	public class DownloadCacheEntry : IDownloadCacheEntry
	{
		/// <summary>
		/// Static, so one resolver serves every entry. With none set, each download uses WWWBridge.
		/// </summary>
		private static WWWBridgeResolver webBridgeResolver;

		private readonly IFileCacheManager fileCache;
		private readonly SimpleOperation op;
		private float progress;

		public DownloadCacheEntry(IDownloadCacheInstructionMap map, IFileCacheManager fileCache)
		{
			Map = map;
			this.fileCache = fileCache;
			// Download is an iterator, so no request is made until the first Step.
			op = new SimpleOperation(Download());
			op.OperationFinishedEvent += OnFinished;
		}

		// A finished entry for a file already in the cache.
		internal DownloadCacheEntry(IDownloadCacheInstructionMap map, IFileCacheEntry cached)
		{
			Map = map;
			FullFilePath = cached.FullFilePath;
			CacheTime = cached.CacheTime;
			op = new SimpleOperation(null);
		}

		public static void SetWebBridgeResolver(WWWBridgeResolver resolver)
		{
			webBridgeResolver = resolver;
		}

		// T for http and https URLs, WWWBridge for the others.
		public static WWWBridgeResolver ResolverForRemoteUrls<T>() where T : IDownloadCacheWebBridge, new()
		{
			return url => url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
				? (IDownloadCacheWebBridge)new T()
				: new WWWBridge();
		}

		public string Url { get { return Map.URL; } }

		public string FullFilePath { get; private set; }

		public bool UpdatedCache { get; private set; }

		public DateTime? CacheTime { get; private set; }

		public IDownloadCacheInstructionMap Map { get; private set; }

		public bool IsDone
		{
			get
			{
				// Reading IsDone advances the download one step, so polling it each frame is
				// enough to drive it; each extra read in a frame is an extra step.
				Step();
				return op.IsDone;
			}
		}

		/// <summary>
		/// The transfer fills 0 to 0.5 and post-download work fills 0.5 to 1. For example, a
		/// transfer at 60% shows 0.3.
		/// </summary>
		public float Progress { get { return op.IsDone ? 1f : progress; } }

		public string Error { get { return op.Error; } }

		public Exception Exception { get { return op.Exception; } }

		internal bool Finished { get { return op.IsDone; } }

		internal void Step()
		{
			if (!op.IsDone)
			{
				op.MoveNext();
			}
		}

		private IEnumerator Download()
		{
			string url = Map.URL;
			byte[] postData = null;
			Dictionary<string, string> headers = Map.CustomHeaders != null ? new Dictionary<string, string>(Map.CustomHeaders) : new Dictionary<string, string>();
			// A VirtualEntry takes precedence over the real cache, so its time is the one sent.
			IFileCacheEntry cached = Map.VirtualEntry ?? fileCache.GetEntry(Map.URL);
			if (cached != null && cached.CacheTime.HasValue)
			{
				// The time is converted to UTC and written in RFC 1123 form ("R"), the format HTTP
				// date headers use.
				headers["If-Modified-Since"] = cached.CacheTime.Value.ToUniversalTime().ToString("R", CultureInfo.InvariantCulture);
			}
			if (Map.PrepareDownloadLogic != null)
			{
				// Runs after the header is set, so it can change or drop it, or alter url and
				// postData; the resolver then sees the changed url.
				Map.PrepareDownloadLogic(ref url, ref postData, ref headers);
			}

			IDownloadCacheWebBridge web = webBridgeResolver != null ? webBridgeResolver(url) : new WWWBridge();
			web.Start(url, postData, headers);
			while (!web.IsDone)
			{
				progress = web.Progress * 0.5f;
				yield return false;
			}

			// A 304 counts as a hit only when a cached copy exists. The path then points at that
			// copy, and UpdatedCache stays false. A 304 without a copy falls through to the checks
			// below.
			if (web.StatusCode == 304 && cached != null)
			{
				FullFilePath = cached.FullFilePath;
				CacheTime = cached.CacheTime;
			}
			else if (!string.IsNullOrEmpty(web.Error))
			{
				// Throwing ends the download with nothing cached.
				throw new Exception("Failed to download '" + url + "': " + web.Error);
			}
			else
			{
				// Stored under Map.URL, not the possibly rewritten url, so lookups by the original
				// URL find it. This write is synchronous.
				IFileCacheEntry stored = fileCache.Cache(Map.URL, LastModified(web), web.Bytes);
				if (stored.Exception != null)
				{
					throw new Exception("Failed to cache '" + Map.URL + "'", stored.Exception);
				}
				FullFilePath = stored.FullFilePath;
				CacheTime = stored.CacheTime;
				UpdatedCache = true;
			}
			progress = 0.5f;

			// The callback gets a setter that maps its own 0 to 1 onto 0.5 to 1; for example, 0.4
			// gives 0.7.
			ISimpleOp postOp = Map.PostDownloadCB != null ? Map.PostDownloadCB(this, p => progress = 0.5f + p * 0.5f) : null;
			if (postOp != null)
			{
				while (postOp.MoveNext())
				{
					yield return false;
				}
				if (postOp.Exception != null)
				{
					throw new Exception("Failed to process '" + Map.URL + "' after its download", postOp.Exception);
				}
			}
		}

		// The server's Last-Modified, or now.
		private static DateTime LastModified(IDownloadCacheWebBridge web)
		{
			if (web.ResponseHeaders != null)
			{
				foreach (KeyValuePair<string, string> header in web.ResponseHeaders)
				{
					DateTime time;
					// A value without a zone is read as UTC. An unparsable header is skipped,
					// leading to the current time.
					if (string.Equals(header.Key, "Last-Modified", StringComparison.OrdinalIgnoreCase)
						&& DateTime.TryParse(header.Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time))
					{
						return time;
					}
				}
			}
			return DateTime.UtcNow;
		}

		private void OnFinished(SimpleOperation finished)
		{
			// The flag is chosen by outcome. Removing after completion also deletes a copy that a
			// 304 kept.
			if (finished.Exception != null ? Map.RemoveFromCacheIfFail : Map.RemoveFromCacheAfterComplete)
			{
				fileCache.RemoveEntry(Map.URL);
			}
		}
	}
}
