/*
 * Stored form of an unlock code, with the same four fields as its cache info.
 */
using System;

namespace belmevel.Internal
{
    public interface IUnlockCodeDBEntry
    {
        string ID
            { get; }
        string Name
            { get; }
        string[] ChannelIDs
            { get; }
        DateTime? LastModified
            { get; }
    }
}
