using System.Collections.Generic;

namespace Zenvoro.Content.Cache
{
	/// <summary>
	/// What DownloadCacheManager is to do with one URL.
	/// </summary>
	public class DownloadCacheInstructionMap : IDownloadCacheInstructionMap
	{
		public string URL { get; set; }

		public Dictionary<string, string> CustomHeaders { get; set; }

		// Stands for a cached copy kept elsewhere: its CacheTime goes out as If-Modified-Since.
		public IFileCacheEntry VirtualEntry { get; set; }

		public bool RemoveFromCacheIfFail { get; set; }

		public bool RemoveFromCacheAfterComplete { get; set; }

		public PrepareWWWDelegate PrepareDownloadLogic { get; set; }

		/// <summary>
		/// PostCacheUnzipOp.GeneratePostDownloadLogicFactoryFunc builds one of these; with
		/// skipIfNotUpdated it returns null when the cache was left as it was.
		/// </summary>
		public PostDownloadLogicFactory PostDownloadCB { get; set; }
	}
}
