/*
 * Metadata of a manifest: its ID, version, last modification time, an override flag and the cache
 * info of each file it lists.
 */
using System;

using ICSharpCode.SharpZipLib.Zip;


using Zenvoro.Content;
using Zenvoro.Content.ARP;

namespace belmevel.Internal
{
    public interface IManifestCacheInfo
    {
        string ID
            { get; }
        IMajMinBuildInfo Version
            { get; }
        DateTime? LastModifiedTime
            { get; }
        /// <summary>
        /// Nullable, unlike the stored entry's flag, so null must be mapped to a value before
        /// saving.
        /// </summary>
        bool? IsOverride
            { get; }
        IARPFileCacheInfo[] Files
            { get; }
    }
}
