/*
 * Stores byte arrays or existing files under string keys with a cache time, either directly or
 * asynchronously, and returns an entry that tracks each write. Completion, failure and
 * cancellation are raised as events that carry both the entry and the manager.
 */
using UnityEngine;
using System;
using eldalio.Misc;
using eldalio.Operations;

namespace Zenvoro.Content.Cache {
	/// <summary>
	/// Passing the manager lets one handler serve several managers.
	/// </summary>
	public delegate void FileCacheManagerEntryDelegate(IFileCacheEntry entry, IFileCacheManager manager);

	public interface IFileCacheManager {
		event FileCacheManagerEntryDelegate CacheCompleteEvent;

		event FileCacheManagerEntryDelegate CacheFailedEvent;

		event FileCacheManagerEntryDelegate CacheCancelledEvent;

		string[] GetAllKeys();
	
	  bool IsCurrentlyCaching(string key);
	
	  bool HasEntry(string forKey);

	  bool HasCachedEntry(string forKey);
	
	  IFileCacheEntry GetEntry(string key);

	  string GetElementFilePath(string key);
	
	  DateTime? GetEntryCacheTime(string key);

	  bool RemoveEntry(string forKey);
	
	  bool RemoveAllEntries();
	
	  IFileCacheEntry Cache(string key, DateTime cacheTime, byte[] bytes);

	  IFileCacheEntry CacheAsync(string key, DateTime cacheTime, byte[] bytes);

	  IFileCacheEntry Cache(string key, DateTime cacheTime, string filepath, bool copy);

	  IFileCacheEntry CacheAsync(string key, DateTime cacheTime, string filepath, bool copy);
	}
}
