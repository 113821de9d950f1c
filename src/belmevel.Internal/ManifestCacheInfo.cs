/*
 * Plain data holder for a manifest; ManifestDownloadOp reads its file list, IsOverride flag, ID,
 * version and modified time.
 */
namespace belmevel.Internal
{
    using Zenvoro.Content;
    using System;

    public class ManifestCacheInfo : IManifestCacheInfo
    {
        public ManifestCacheInfo()
        {
        }

        public string ID { get; set; }
        public IMajMinBuildInfo Version { get; set; }
        public DateTime? LastModifiedTime { get; set; }
        public bool? IsOverride { get; set; }
        public IARPFileCacheInfo[] Files { get; set; }
    }
}
