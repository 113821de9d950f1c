/*
 * Stored form of a scene, which refers to its manifest by ID instead of holding the manifest's
 * cache info.
 */
using Zenvoro.Content;

namespace belmevel.Internal
{
    public interface ISceneDBEntry
    {
        string ID
            { get; }
        string Name
            { get; }
        IMajMinBuildInfo Version
            { get; }
        string ManifestID
            { get; }
        System.DateTime? LastModified
            { get; }
    }
}
