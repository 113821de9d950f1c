/*
 * Metadata of a scene: its ID, name, version, last modification time and the cache info of its
 * manifest.
 */
using Zenvoro.Content;

namespace belmevel.Internal
{
    public interface ISceneCacheInfo
    {
        string ID
            { get; }
        string Name
            { get; }
        IMajMinBuildInfo Version
            { get; }
        System.DateTime? LastModifiedTime
            { get; }
        IManifestCacheInfo Manifest
            { get; }
    }
}
