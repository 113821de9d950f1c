/*
 * Stores scene entries as strings in a file-system data bridge rooted at the scene folder under
 * RootDir. The bridge is created on first access and given handlers that turn entries to and from
 * JSON, normalizing modified times to UTC as they load. Queries and removals build on All, and
 * bulk removals go one ID at a time through Remove so the count reflects entries actually dropped.
 */
namespace belmevel.Internal
{
    using Brilarex.Data;
    using System;
    using System.Collections.Generic;

    public class SceneDB : ISceneDB
    {
        /// <summary>
        /// Backing bridge, null until the DB property first builds it.
        /// </summary>
        private FileSystemDataBridge<ISceneDBEntry, SceneDBEntry> cachedDB;

        public SceneDB(string rootDir)
        {
            this.RootDir = rootDir;
        }

        private FileSystemDataBridge<ISceneDBEntry, SceneDBEntry> DB
        {
            // Built lazily, so RootDir is read on first use; a RootDir of data gives the folder
            // data/scene.
            get
            {
                if (this.cachedDB == null)
                {
                    this.cachedDB = new FileSystemDataBridge<ISceneDBEntry, SceneDBEntry>();
                    this.cachedDB.SetLoadFromCacheStringHandler(this.SceneDBEntryFromString);
                    this.cachedDB.SetWriteToCacheStringHandler(this.SceneDBEntryToString);
                    this.cachedDB.DataBaseRootDir = string.Format("{0}/{1}", this.RootDir, "scene");
                }

                return this.cachedDB;
            }
        }

        public string RootDir { get; private set; }

        public bool HasEntry(string id)
        {
            return this.DB.HasID(id);
        }

        public ISceneDBEntry FindEntry(string id)
        {
            return this.DB.GetData(id);
        }

        public ISceneDBEntry[] All()
        {
            return this.DB.GetCachedData();
        }

        /// <summary>
        /// A null predicate returns every entry; otherwise non-matching entries are removed from a
        /// copy of the list.
        /// </summary>
        public ISceneDBEntry[] All(Predicate<ISceneDBEntry> match)
        {
            if (match == null)
            {
                return this.All();
            }

            List<ISceneDBEntry> range = new List<ISceneDBEntry>(this.All());

            //We go through the list in reverse because we have no certainty how .Where() works
            for (int i = range.Count - 1; i >= 0; i--)
            {
                // Walking backwards keeps the unvisited lower indices fixed when RemoveAt shifts
                // later items down.
                if (!match(range[i]))
                {
                    range.RemoveAt(i);
                }
            }

            return range.ToArray();
        }

        /// <summary>
        /// A null entry returns false without touching storage, while a null or empty ID throws;
        /// otherwise the entry is stored under its ID.
        /// </summary>
        public bool Save(ISceneDBEntry entry)
        {
            if (entry == null)
            {
                return false;
            }
            else if (string.IsNullOrEmpty(entry.ID))
            {
                throw new ArgumentException("Entry does not have an id", "entry");
            }

            this.DB.Set(entry.ID, entry);
            return true;
        }

        public bool Remove(string id)
        {
            if (this.DB.HasID(id))
            {
                this.DB.DropID(id);
                return true;
            }

            return false;
        }

        public int RemoveAll()
        {
            return this.PerformRemoveEntries(this.All());
        }

        /// <summary>
        /// Unlike All, a null predicate here removes nothing and returns 0.
        /// </summary>
        public int RemoveAllEntries(Predicate<ISceneDBEntry> match)
        {
            if (match != null)
            {
                return this.PerformRemoveEntries(this.All(match));
            }

            return 0;
        }

        /// <summary>
        /// Unknown IDs give null; a stored non-UTC time is converted with ToUniversalTime, which
        /// treats an Unspecified kind as local time.
        /// </summary>
        public DateTime? GetLastModifiedTimeUTC(string forID)
        {
            SceneDBEntry entry = this.DB.GetData(forID);
            if (entry != null)
            {
                if (entry.LastModified.HasValue)
                {
                    if (entry.LastModified.Value.Kind != DateTimeKind.Utc)
                    {
                        return entry.LastModified.Value.ToUniversalTime();
                    }
                }

                return entry.LastModified;
            }

            return null;
        }

        /// <summary>
        /// Entries of other ISceneDBEntry types are copied into a SceneDBEntry before serializing;
        /// a null entry becomes an empty string.
        /// </summary>
        private string SceneDBEntryToString(ISceneDBEntry entry)
        {
            SceneDBEntry sceneEntry = entry as SceneDBEntry;
            if (sceneEntry == null && entry != null)
            {
                sceneEntry = new SceneDBEntry(entry);
            }

            return (sceneEntry == null) ? string.Empty : sceneEntry.ToJSON().Print(false);
        }

        private SceneDBEntry SceneDBEntryFromString(string str)
        {
            SceneDBEntry ret = SceneDBEntry.FromJSON(new JSONObject(str, -2, false, false));
            if (ret != null)
            {
                //Ensure utc
                if (ret.LastModified.HasValue)
                {
                    if (ret.LastModified.Value.Kind != DateTimeKind.Utc)
                    {
                        ret.LastModified = ret.LastModified.Value.ToUniversalTime();
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Skips null items and counts only IDs that Remove actually found.
        /// </summary>
        private int PerformRemoveEntries(ISceneDBEntry[] entries)
        {
            int nRemoved = 0;

            if (entries != null)
            {
                for (int i = 0; i < entries.Length; i++)
                {
                    if (entries[i] != null)
                    {
                        if (this.Remove(entries[i].ID))
                        {
                            nRemoved++;
                        }
                    }
                }
            }

            return nRemoved;
        }
    }
}
