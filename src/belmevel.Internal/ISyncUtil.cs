/*
 * Gives access to the file, manifest, channel, scene and unlock code databases, and builds JSON
 * status strings. Each status method takes any number of IDs or server channel infos, including
 * none, because its parameter is declared params.
 */
namespace belmevel.Internal
{
    public interface ISyncUtil
    {
        IARPFileDB ARPFileBridge
            { get; }
        IManifestDB ManifestBridge
            { get; }
        IChannelDB ChannelBridge
            { get; }
        ISceneDB SceneBridge
            { get; }
        IUnlockCodeDB UnlockCodeBridge
            { get; }

        string GenerateCurrentCacheStatusJSON(
            params string[] forIds
        );

        string GenerateCurrentUnlockCodeStatusJSON(
            params string[] forIds
        );

        string GenerateComparisonCacheStatusJSON(
            params IChannelCacheInfo[] serverInfos
        );
    }
}
