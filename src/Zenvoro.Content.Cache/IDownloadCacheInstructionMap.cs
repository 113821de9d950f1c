/*
 * Bundles the instructions for one cached download: URL, headers, removal rules, and hooks that
 * run before the request and after it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Zenvoro.Content.Cache
{
  public delegate void ProgressDelegate(float curProgress);

  public delegate eldalio.Operations.ISimpleOp PostDownloadLogicFactory(IDownloadCacheEntry forEntry, ProgressDelegate progressCB);

  /// <summary>
  /// Takes the URL, body and headers by ref so the hook can replace any of them.
  /// </summary>
  public delegate void PrepareWWWDelegate(ref string url, ref byte[] postData, ref Dictionary<string, string> headers);

  public interface IDownloadCacheInstructionMap {
  	string URL { get; }

  	Dictionary<string, string> CustomHeaders { get; }

    IFileCacheEntry VirtualEntry { get; }

  	bool RemoveFromCacheIfFail { get; }

  	bool RemoveFromCacheAfterComplete { get; }

  	PrepareWWWDelegate PrepareDownloadLogic { get; }

  	PostDownloadLogicFactory PostDownloadCB { get; }
  }
}
