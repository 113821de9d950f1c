using System;
using System.Threading.Tasks;

namespace Zenvoro.Content.Cache
{
	/// <summary>
	/// One file kept by FileCacheManager under its key. An entry cached asynchronously is done once its
	/// background write has ended and it has been polled: the poll hands the file to the cache.
	/// </summary>
	public class FileCacheEntry : IFileCacheEntry
	{
		private Task writing;
		/// <summary>
		/// This is non-null only until the background write has been handed over; null means done.
		/// </summary>
		private Action<FileCacheEntry> finishWriting;

		private FileCacheEntry(string key, string fullFilePath, DateTime? cacheTime)
		{
			Key = key;
			FullFilePath = fullFilePath;
			CacheTime = cacheTime;
		}

		internal FileCacheEntry(string key, string fullFilePath, DateTime? cacheTime, Exception exception)
			: this(key, fullFilePath, cacheTime)
		{
			Exception = exception;
		}

		internal FileCacheEntry(string key, string fullFilePath, DateTime? cacheTime, Task writing, Action<FileCacheEntry> finishWriting)
			: this(key, fullFilePath, cacheTime)
		{
			this.writing = writing;
			this.finishWriting = finishWriting;
		}

		/// <summary>
		/// This is for a file already on disk or written synchronously: it is done from the start.
		/// </summary>
		public static FileCacheEntry CreateFinishedEntry(string key, string fullFilePath, DateTime? cacheTime)
		{
			return new FileCacheEntry(key, fullFilePath, cacheTime);
		}

		public string Key { get; private set; }

		public string FullFilePath { get; private set; }

		public DateTime? CacheTime { get; private set; }

		public bool Cancelled { get; internal set; }

		public bool IsDone
		{
			get
			{
				// The hand-over runs once, on the first poll after the write ends; clearing the
				// field first keeps a re-entrant poll from running it twice.
				if (finishWriting != null && writing.IsCompleted)
				{
					Action<FileCacheEntry> finish = finishWriting;
					finishWriting = null;
					finish(this);
				}
				return finishWriting == null;
			}
		}

		/// <summary>
		/// Progress is only ever 0 or 1, because the background write reports no partial progress.
		/// </summary>
		public float Progress { get { return IsDone ? 1f : 0f; } }

		public string Error { get { return Exception != null ? Exception.Message : null; } }

		public Exception Exception { get; internal set; }
	}
}
