/*
 * Plain data holder describing a channel: ID, name, version, modified time, its manifest and the
 * scene descriptions it contains.
 */
namespace belmevel.Internal
{
    using Zenvoro.Content;
    using System;

    public class ChannelCacheInfo : IChannelCacheInfo
    {
        public ChannelCacheInfo()
        {

        }

        public string ID { get; set; }
        public string Name { get; set; }
        public IMajMinBuildInfo Version { get; set; }
        public DateTime? LastModifiedTime { get; set; }
        public IManifestCacheInfo Manifest { get; set; }
        public ISceneCacheInfo[] Scenes { get; set; }
    }
}
