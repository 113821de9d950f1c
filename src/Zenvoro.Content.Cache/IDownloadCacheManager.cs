/*
 * Starts, looks up and deletes cached downloads by URL and returns entries that the caller can
 * poll for completion. A request can be a bare URL, a URL with a pre-request hook, or a full
 * instruction map.
 */
using UnityEngine;
using Zenvoro.Content.Cache;

namespace Zenvoro.Content.Cache
{
  public interface IDownloadCacheManager {
    bool DeleteCachedUrl(string url);

    bool DeleteAllCachedUrls();

    IDownloadCacheEntry LookupUrl(string url);

    IDownloadCacheEntry DownloadUrl(string url);

    IDownloadCacheEntry DownloadUrl(string url, PrepareWWWDelegate prepareWWWLogic);
  
    IDownloadCacheEntry DownloadUrl(IDownloadCacheInstructionMap map);

    IDownloadCacheEntry DownloadUrlIfNotCached(string url);

    IDownloadCacheEntry DownloadUrlIfNotCached(string url, PrepareWWWDelegate prepareWWWLogic);

    IDownloadCacheEntry DownloadUrlIfNotCached(IDownloadCacheInstructionMap map);

    void PumpOperations();
  }
}
