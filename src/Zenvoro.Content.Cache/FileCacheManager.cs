/*
 * Maps each key to a folder under RootDirectory named by the lowercase hex SHA-1 of the key's
 * UTF-8 bytes. The folder holds the key text, a "file" folder with the data, and a "time" file of
 * UTC ticks written last, so only folders with a time file count as cached. Synchronous caching
 * writes in place and raises its event at once. Asynchronous caching writes to a temp folder on a
 * worker task, keeps the entry in caching, and moves the file in when the entry's IsDone is
 * polled. Caching a key again, or removing it, cancels any pending async entry for it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Zenvoro.Content.Cache
{
	/// <summary>
	/// Files kept on disk by key: each in a folder of its own under RootDirectory, named by a hash of the key,
	/// holding the key, the file and (once the file is complete) its cache time.
	/// </summary>
	public class FileCacheManager : IFileCacheManager
	{
		/// <summary>
		/// Async entries whose file has not yet been moved in, by key. Only the caller's thread
		/// uses this map; the worker task never touches it.
		/// </summary>
		private readonly Dictionary<string, FileCacheEntry> caching = new Dictionary<string, FileCacheEntry>();

		public FileCacheManager(string rootDirectory)
		{
			RootDirectory = rootDirectory;
		}

		public event FileCacheManagerEntryDelegate CacheCompleteEvent;

		public event FileCacheManagerEntryDelegate CacheFailedEvent;

		public event FileCacheManagerEntryDelegate CacheCancelledEvent;

		public string RootDirectory { get; private set; }

		public string[] GetAllKeys()
		{
			if (!Directory.Exists(RootDirectory))
			{
				return new string[0];
			}
			// Folders without a time file are skipped, including incomplete entries and the tmp
			// folder.
			return Directory.GetDirectories(RootDirectory)
				.Where(dir => File.Exists(dir + "/time"))
				.Select(dir => File.ReadAllText(dir + "/key"))
				.ToArray();
		}

		public bool IsCurrentlyCaching(string key)
		{
			return caching.ContainsKey(key);
		}

		public bool HasEntry(string forKey)
		{
			return IsCurrentlyCaching(forKey) || HasCachedEntry(forKey);
		}

		public bool HasCachedEntry(string forKey)
		{
			// A pending async entry has no time file yet and does not count.
			return File.Exists(EntryDirectory(forKey) + "/time");
		}

		public IFileCacheEntry GetEntry(string key)
		{
			FileCacheEntry entry;
			if (caching.TryGetValue(key, out entry))
			{
				// A pending entry is returned itself, so the caller can poll it to completion.
				return entry;
			}
			return HasCachedEntry(key) ? FileCacheEntry.CreateFinishedEntry(key, ElementFilePath(key), GetEntryCacheTime(key)) : null;
		}

		public string GetElementFilePath(string key)
		{
			return HasCachedEntry(key) ? ElementFilePath(key) : null;
		}

		public DateTime? GetEntryCacheTime(string key)
		{
			long ticks;
			// A time file that can't be parsed gives null, as a missing one does.
			if (HasCachedEntry(key) && long.TryParse(File.ReadAllText(EntryDirectory(key) + "/time"), NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks))
			{
				return new DateTime(ticks, DateTimeKind.Utc);
			}
			return null;
		}

		// Removes the file kept under the key, and cancels its caching if it is under way.
		public bool RemoveEntry(string forKey)
		{
			// Cancelling first means a pending write's later poll sees Cancelled and only deletes
			// its temp folder, instead of storing the file again after this removal.
			bool removed = CancelCaching(forKey);
			string dir = EntryDirectory(forKey);
			if (Directory.Exists(dir))
			{
				Directory.Delete(dir, true);
				removed = true;
			}
			return removed;
		}

		public bool RemoveAllEntries()
		{
			bool removed = false;
			// The keys are copied because RemoveEntry changes caching during the loop.
			foreach (string key in caching.Keys.Concat(GetAllKeys()).Distinct().ToArray())
			{
				removed |= RemoveEntry(key);
			}
			return removed;
		}

		public IFileCacheEntry Cache(string key, DateTime cacheTime, byte[] bytes)
		{
			return Store(key, cacheTime, path => File.WriteAllBytes(path, bytes));
		}

		public IFileCacheEntry CacheAsync(string key, DateTime cacheTime, byte[] bytes)
		{
			return StoreAsync(key, cacheTime, path => File.WriteAllBytes(path, bytes));
		}

		public IFileCacheEntry Cache(string key, DateTime cacheTime, string filepath, bool copy)
		{
			return Store(key, cacheTime, path => CopyOrMove(filepath, path, copy));
		}

		public IFileCacheEntry CacheAsync(string key, DateTime cacheTime, string filepath, bool copy)
		{
			return StoreAsync(key, cacheTime, path => CopyOrMove(filepath, path, copy));
		}

		private FileCacheEntry Store(string key, DateTime cacheTime, Action<string> writeFile)
		{
			FileCacheEntry entry;
			// Any pending async write for the key is cancelled first, so this synchronous write is
			// not overwritten by it later.
			CancelCaching(key);
			try
			{
				Write(key, cacheTime, writeFile);
				entry = FileCacheEntry.CreateFinishedEntry(key, ElementFilePath(key), cacheTime.ToUniversalTime());
			}
			catch (Exception ex)
			{
				// A failed entry has no path or time. A folder left partly written has no time
				// file, so it does not count as cached.
				entry = new FileCacheEntry(key, null, null, ex);
			}
			Raise(entry.Exception == null ? CacheCompleteEvent : CacheFailedEvent, entry);
			return entry;
		}

		// The file is written to a temporary folder in the background; the entry's poll stores it.
		private FileCacheEntry StoreAsync(string key, DateTime cacheTime, Action<string> writeFile)
		{
			// A fresh GUID-named folder per call keeps parallel writes, even of the same key,
			// apart.
			string temp = RootDirectory + "/tmp/" + Guid.NewGuid().ToString("N");
			Task writing = Task.Run(() =>
			{
				Directory.CreateDirectory(temp);
				writeFile(temp + "/file");
			});
			// The final path and time are known up front, but the file only reaches that path when
			// the poll runs the callback.
			FileCacheEntry entry = new FileCacheEntry(key, ElementFilePath(key), cacheTime.ToUniversalTime(), writing, finished =>
			{
				// A cancelled entry only has its temp folder deleted; its cancel event was raised
				// when it was cancelled.
				if (!finished.Cancelled)
				{
					caching.Remove(key);
					try
					{
						// Wait rethrows a failed write wrapped in an AggregateException, which is
						// unwrapped below to the inner exception.
						writing.Wait();
						// Going through Write gives the moved file the same key and time files as
						// the synchronous path.
						Write(key, cacheTime, path => File.Move(temp + "/file", path));
					}
					catch (Exception ex)
					{
						finished.Exception = ex is AggregateException ? ex.InnerException : ex;
					}
					Raise(finished.Exception == null ? CacheCompleteEvent : CacheFailedEvent, finished);
				}
				if (Directory.Exists(temp))
				{
					Directory.Delete(temp, true);
				}
			});
			// Cancelling after the new entry is built still removes any older pending entry for
			// the key before this one takes its place.
			CancelCaching(key);
			caching[key] = entry;
			return entry;
		}

		private void Write(string key, DateTime cacheTime, Action<string> writeFile)
		{
			string dir = EntryDirectory(key);
			// The old folder is deleted first so no stale file or time survives. Because the time
			// file is written last, a failure partway leaves the entry uncached.
			if (Directory.Exists(dir))
			{
				Directory.Delete(dir, true);
			}
			// One call creates both the entry folder and its "file" subfolder.
			Directory.CreateDirectory(dir + "/file");
			File.WriteAllText(dir + "/key", key);
			writeFile(ElementFilePath(key));
			// Invariant-culture ticks, which GetEntryCacheTime parses back as a UTC DateTime.
			File.WriteAllText(dir + "/time", cacheTime.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture));
		}

		private bool CancelCaching(string key)
		{
			FileCacheEntry entry;
			if (!caching.TryGetValue(key, out entry))
			{
				return false;
			}
			caching.Remove(key);
			entry.Cancelled = true;
			Raise(CacheCancelledEvent, entry);
			return true;
		}

		private string EntryDirectory(string key)
		{
			// The 20-byte hash gives a 40-character folder name whatever the key's length or
			// characters.
			byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(key));
			return RootDirectory + "/" + Convert.ToHexString(hash).ToLowerInvariant();
		}

		// The file keeps the last part of the key's path as its name (a URL's file name), or "data".
		private string ElementFilePath(string key)
		{
			// The query is cut and the last path segment kept: "a/b.png?v=2" gives "b.png",
			// "a/dir/" gives "" and so "data", and "abc" with no slash stays "abc".
			string name = key.Split('?')[0];
			name = name.Substring(name.LastIndexOf('/') + 1);
			return EntryDirectory(key) + "/file/" + (name.Length > 0 ? name : "data");
		}

		private static void CopyOrMove(string from, string to, bool copy)
		{
			if (copy)
			{
				// File.Copy and File.Move here don't overwrite, but Write has already deleted the
				// entry folder, so the target does not exist.
				File.Copy(from, to);
			}
			else
			{
				File.Move(from, to);
			}
		}

		private void Raise(FileCacheManagerEntryDelegate handler, IFileCacheEntry entry)
		{
			if (handler != null)
			{
				// Handlers receive the entry together with this manager.
				handler(entry, this);
			}
		}
	}
}
