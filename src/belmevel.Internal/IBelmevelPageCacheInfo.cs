/*
 * Declares the cache metadata of a downloadable page, a single page download operation, and a
 * combined operation that covers a pre-landing page and a landing page. The combined operation has
 * separate started, failed and completed events for each of the two pages, and every handler
 * receives the cache info of the page concerned.
 */
using System;

namespace belmevel.Internal
{
    public delegate void PageDownloadStartedDelegate(IBelmevelPageCacheInfo cacheInfo);
    public delegate void PageDownloadFailedDelegate(IBelmevelPageCacheInfo cacheInfo, string error);
    /// <summary>
    /// The skipped flag lets a completion handler tell a skipped download apart from one that ran.
    /// </summary>
    public delegate void PageDownloadCompletedDelegate(IBelmevelPageCacheInfo cacheInfo, bool skipped);

    public interface IBelmevelPageCacheInfo
    {
        string ID
            { get; }
        string Version
            { get; }
        string ZipUrl
            { get; }
        /// <summary>
        /// LastModifiedTime and Size are nullable, so callers must handle null before comparing or
        /// summing them.
        /// </summary>
        DateTime? LastModifiedTime
            { get; }
        int? Size
            { get; }
    }

    /// <summary>
    /// Because it implements IEnumerator, a caller can advance the download step by step, for
    /// example as a Unity coroutine, and it implements IDisposable as well.
    /// </summary>
    public interface IBelmevelPageDLOp : System.Collections.IEnumerator, System.IDisposable, eldalio.Operations.ICompletionChecker, eldalio.Operations.ISimpleOp
    {
        bool Skipped
            { get; }
    }

    public interface ILandingPageDLOp : eldalio.Operations.ICompletionChecker
    {
        event PageDownloadStartedDelegate PreLandingPageDownloadStartedEvent;
        event PageDownloadFailedDelegate PreLandingPageDownloadFailedEvent;
        event PageDownloadCompletedDelegate PreLandingPageDownloadCompletedEvent;
        event PageDownloadStartedDelegate LandingPageDownloadStartedEvent;
        event PageDownloadFailedDelegate LandingPageDownloadFailedEvent;
        event PageDownloadCompletedDelegate LandingPageDownloadCompletedEvent;

        BelmevelPageBridge PageBridge
            { get; }
        IBelmevelPageCacheInfo PreLandingCacheInfo
            { get; }
        IBelmevelPageCacheInfo LandingCacheInfo
            { get; }
    }
}
