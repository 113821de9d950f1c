/*
 * Metadata of an unlock code: its ID, name, the IDs of its channels and last modification time.
 */
using System;

namespace belmevel.Internal
{
    public interface IUnlockCodeCacheInfo
    {
        string ID
            { get; }
        string Name
            { get; }
        string[] ChannelIDs
            { get; }
        DateTime? LastModifiedTime
            { get; }
    }
}
