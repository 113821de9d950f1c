/*
 * Tracks one cached download: its URL, local file, cache time and the instructions behind it.
 */
namespace Zenvoro.Content.Cache {
	public interface IDownloadCacheEntry : eldalio.Operations.ICompletionChecker {
	    string Url { get; }
	
	    string FullFilePath { get; }
	
	    bool UpdatedCache { get; }
	
	    System.DateTime? CacheTime { get; }
		
		IDownloadCacheInstructionMap Map { get; }
	}
}
