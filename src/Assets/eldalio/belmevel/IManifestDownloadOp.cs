using UnityEngine;

using ICSharpCode.SharpZipLib.Zip;

using eldalio.Misc;
using eldalio.Misc.Net;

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
