/*
 * Exposes the manifest info that a download handles and an Updated flag.
 */
using UnityEngine;

using ICSharpCode.SharpZipLib.Zip;

using eldalio.Misc;

using Zenvoro.Content.ARP;

namespace belmevel.Internal
{
    public interface IManifestDownloadOp
    {
        IManifestCacheInfo ManifestInfo
            { get; }

        bool Updated
            { get; }
    }
}
