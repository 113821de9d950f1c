/*
 * Stored form of a manifest. Unlike the cache info, it keeps a non-nullable override flag and
 * refers to its files by ID strings.
 */
using System;

namespace belmevel.Internal
{
    public interface IManifestDBEntry
    {
        string ID
            { get; }
        Zenvoro.Content.IMajMinBuildInfo Version
            { get; }
        bool IsOverride
            { get; }
        DateTime? LastModified
            { get; }
        string[] FileIDs
            { get; }
    }
}
