/*
 * Stores unlock code entries as strings in a file-system data bridge rooted at the unlockcode
 * folder under RootDir. The bridge is built on first access with JSON conversion handlers, and
 * loaded modified times are normalized to UTC. Lookups, filtering and removal all go through that
 * bridge; bulk removals count only IDs that were actually present, and RemoveForName deletes by
 * name rather than by ID.
 */
namespace belmevel.Internal
{
    using Brilarex.Data;
    using System;
    using System.Collections.Generic;

    public class UnlockCodeDB : IUnlockCodeDB
    {
        /// <summary>
        /// Null until the DB property first builds it.
        /// </summary>
        private FileSystemDataBridge<IUnlockCodeDBEntry, UnlockCodeDBEntry> cachedDB;
        
        public UnlockCodeDB(string rootDir)
        {
            this.RootDir = rootDir;
        }

        private FileSystemDataBridge<IUnlockCodeDBEntry, UnlockCodeDBEntry> DB
        {
            // Built once on first use, so RootDir is read then; a RootDir of data gives
            // data/unlockcode.
            get
            {
                if (this.cachedDB == null)
                {
                    this.cachedDB = new FileSystemDataBridge<IUnlockCodeDBEntry, UnlockCodeDBEntry>();
                    this.cachedDB.SetLoadFromCacheStringHandler(this.UnlockCodeDBEntryFromString);
                    this.cachedDB.SetWriteToCacheStringHandler(this.UnlockCodeDBEntryToString);
                    this.cachedDB.DataBaseRootDir = string.Format("{0}/{1}", this.RootDir, "unlockcode");
                }

                return this.cachedDB;
            }
        }

        public string RootDir { get; private set; }

        public bool HasEntry(string id)
        {
            return this.DB.HasID(id);
        }

        public IUnlockCodeDBEntry FindEntry(string id)
        {
            return this.DB.GetData(id);
        }

        public IUnlockCodeDBEntry[] All()
        {
            return this.DB.GetCachedData();
        }

        /// <summary>
        /// A null predicate returns everything; otherwise non-matching entries are removed from a
        /// copy, walking backwards so RemoveAt never shifts an index still to be visited.
        /// </summary>
        public IUnlockCodeDBEntry[] All(Predicate<IUnlockCodeDBEntry> match)
        {
            if (match == null)
            {
                return this.All();
            }

            List<IUnlockCodeDBEntry> range = new List<IUnlockCodeDBEntry>(this.All());

            //We go through the list in reverse because we have no certainty how .Where() works
            for (int i = range.Count - 1; i >= 0; i--)
            {
                if (!match(range[i]))
                {
                    range.RemoveAt(i);
                }
            }

            return range.ToArray();
        }

        /// <summary>
        /// Null entries return false without storing; a null or empty ID throws ArgumentException;
        /// otherwise the entry is stored under its ID.
        /// </summary>
        public bool Save(IUnlockCodeDBEntry entry)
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

        /// <summary>
        /// Removes every entry whose Name equals the argument and returns true if at least one was
        /// removed; a null name matches entries that have no name.
        /// </summary>
        public bool RemoveForName(string name)
        {
            return this.RemoveAllEntries((c) =>
            {
                return c.Name == name;
            }) > 0;
        }

        public int RemoveAll()
        {
            return this.PerformRemoveEntries(this.All());
        }

        /// <summary>
        /// Unlike All, a null predicate removes nothing and returns 0.
        /// </summary>
        public int RemoveAllEntries(Predicate<IUnlockCodeDBEntry> match)
        {
            if (match != null)
            {
                return this.PerformRemoveEntries(this.All(match));
            }

            return 0;
        }

        /// <summary>
        /// Unknown IDs give null; a stored non-UTC time goes through ToUniversalTime, which treats
        /// an Unspecified kind as local.
        /// </summary>
        public DateTime? GetLastModifiedTimeUTC(string forID)
        {
            UnlockCodeDBEntry entry = this.DB.GetData(forID);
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
        /// Other IUnlockCodeDBEntry types are copied into an UnlockCodeDBEntry so ToJSON can be
        /// used; null serializes to an empty string.
        /// </summary>
        private string UnlockCodeDBEntryToString(IUnlockCodeDBEntry entry)
        {
            UnlockCodeDBEntry unlockCodeEntry = entry as UnlockCodeDBEntry;
            if (unlockCodeEntry == null && entry != null)
            {
                unlockCodeEntry = new UnlockCodeDBEntry(entry);
            }

            return (unlockCodeEntry == null) ? string.Empty : unlockCodeEntry.ToJSON().Print(false);
        }

        private UnlockCodeDBEntry UnlockCodeDBEntryFromString(string str)
        {
            UnlockCodeDBEntry ret = UnlockCodeDBEntry.FromJSON(new JSONObject(str, -2, false, false));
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
        /// Skips null items; the count includes only IDs that Remove found.
        /// </summary>
        private int PerformRemoveEntries(IUnlockCodeDBEntry[] entries)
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
