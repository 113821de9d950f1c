/*
 * Tracks one keyed file cache write, its target path and cancellation.
 */
namespace Zenvoro.Content.Cache {
	public interface IFileCacheEntry : eldalio.Operations.ICompletionChecker {
	    string Key { get; }

	    string FullFilePath { get; }

	    System.DateTime? CacheTime { get; }

	    bool Cancelled { get; }
	}
}
