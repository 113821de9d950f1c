namespace belmevel.Internal
{
    using System;
    using UnityEngine;

    /// <summary>
    /// The five cache databases, on one root: temporaryCachePath/data (not temporaryCachePath/belmevel,
    /// whose channel and arp folders SetupController empties at every start).
    /// </summary>
    public class SyncUtil : ISyncUtil
    {
        public SyncUtil()
        {
            // All five databases open on the same root, so changing it here moves every one of
            // them.
            string rootDir = Application.temporaryCachePath + "/data";
            this.ARPFileBridge = new ARPFileDB(rootDir);
            this.ManifestBridge = new ManifestDB(rootDir);
            this.ChannelBridge = new ChannelDB(rootDir);
            this.SceneBridge = new SceneDB(rootDir);
            this.UnlockCodeBridge = new UnlockCodeDB(rootDir);
        }

        public IARPFileDB ARPFileBridge { get; private set; }
        public IManifestDB ManifestBridge { get; private set; }
        public IChannelDB ChannelBridge { get; private set; }
        public ISceneDB SceneBridge { get; private set; }
        public IUnlockCodeDB UnlockCodeBridge { get; private set; }

        /// <summary>
        /// A JSON array of the cached channels' records; only those of the given ids, if any are given.
        /// </summary>
        public string GenerateCurrentCacheStatusJSON(params string[] forIds)
        {
            JSONObject jsonArr = new JSONObject(JSONObject.Type.ARRAY);

            // With no ids the filter is null, and it is handed to All as it is.
            foreach (IChannelDBEntry entry in this.ChannelBridge.All(this.IDMatch<IChannelDBEntry>(forIds, (e) => e.ID)))
            {
                jsonArr.Add(ChannelDBEntry.ToJSON(new ChannelDBEntry(entry)));
            }

            return jsonArr.Print(false);
        }

        /// <summary>
        /// A JSON array of the known unlock codes' records; only those of the given ids, if any are given.
        /// </summary>
        public string GenerateCurrentUnlockCodeStatusJSON(params string[] forIds)
        {
            JSONObject jsonArr = new JSONObject(JSONObject.Type.ARRAY);

            foreach (IUnlockCodeDBEntry entry in this.UnlockCodeBridge.All(this.IDMatch<IUnlockCodeDBEntry>(forIds, (e) => e.ID)))
            {
                jsonArr.Add(UnlockCodeDBEntry.ToJSON(new UnlockCodeDBEntry(entry)));
            }

            return jsonArr.Print(false);
        }

        /// <summary>
        /// A JSON array with, for each channel the server offers, its id, name, whether it is cached and
        /// whether the cached one is up to date (its last-modified time, to the second, is not older than
        /// the server's).
        /// </summary>
        public string GenerateComparisonCacheStatusJSON(params IChannelCacheInfo[] serverInfos)
        {
            JSONObject jsonArr = new JSONObject(JSONObject.Type.ARRAY);

            if (serverInfos != null)
            {
                foreach (IChannelCacheInfo info in serverInfos)
                {
                    // Null infos and infos without an id are skipped, so the array can be shorter
                    // than the input.
                    if (info == null || string.IsNullOrEmpty(info.ID))
                    {
                        continue;
                    }

                    bool cached = this.ChannelBridge.HasEntry(info.ID);
                    // The time is looked up only for a channel that is cached.
                    DateTime? cachedTime = cached ? this.ChannelBridge.GetLastModifiedTimeUTC(info.ID) : null;

                    JSONObject jsonObj = new JSONObject();
                    jsonObj.AddField("id", info.ID);
                    // A null name leaves the field out.
                    if (info.Name != null)
                    {
                        jsonObj.AddField("name", info.Name);
                    }
                    jsonObj.AddField("cached", cached);
                    jsonObj.AddField("up_to_date", cached && IsUpToDate(cachedTime, info.LastModifiedTime));
                    jsonArr.Add(jsonObj);
                }
            }

            return jsonArr.Print(false);
        }

        private static bool IsUpToDate(DateTime? cachedTime, DateTime? serverTime)
        {
            // A missing time on either side counts as out of date.
            if (!cachedTime.HasValue || !serverTime.HasValue)
            {
                return false;
            }

            // Both times are converted to UTC and cut to whole seconds. Cached 10:00:05.9 and
            // server 10:00:05.1 both fall in second 5, so the cache is up to date; a server time
            // of 10:00:06.0 would be newer. ToUniversalTime treats a time of Unspecified kind as
            // local.
            return serverTime.Value.ToUniversalTime().Ticks / TimeSpan.TicksPerSecond <= cachedTime.Value.ToUniversalTime().Ticks / TimeSpan.TicksPerSecond;
        }

        private Predicate<T> IDMatch<T>(string[] forIds, Func<T, string> idOf)
        {
            if (forIds == null || forIds.Length == 0)
            {
                return null;
            }

            // Array.IndexOf matches ids exactly, case included.
            return (e) => Array.IndexOf(forIds, idOf(e)) >= 0;
        }
    }
}
