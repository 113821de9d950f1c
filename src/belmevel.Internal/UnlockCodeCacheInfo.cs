/*
 * Plain data holder describing an unlock code by ID and name, the channel IDs it covers and a
 * modified time.
 */
namespace belmevel.Internal
{
    using Zenvoro.Content;
    using System;

    public class UnlockCodeCacheInfo : IUnlockCodeCacheInfo
    {
        public UnlockCodeCacheInfo()
        {
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public string[] ChannelIDs { get; set; }
        public DateTime? LastModifiedTime { get; set; }
    }
}
