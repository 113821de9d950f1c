/*
 * Store of manifest entries keyed by ID. It supports lookup, listing with an optional filter,
 * saving and removal, and each bulk removal method returns the number of entries it removed.
 */
using System;

using UnityEngine;


using eldalio.Misc;
using Zenvoro.Content;
using Zenvoro.Content.ARP;

namespace belmevel.Internal
{
    public interface IManifestDB
    {
        bool HasEntry(string id);
        /// <summary>
        /// Returns a nullable time, so callers must handle null when comparing it with server data.
        /// </summary>
        DateTime? GetLastModifiedTimeUTC(string id);
        IManifestDBEntry FindEntry(string id);
        IManifestDBEntry[] All();
        IManifestDBEntry[] All(Predicate<IManifestDBEntry> match);
        bool Save(IManifestDBEntry entry);
        bool Remove(string id);
        int RemoveAll();
        int RemoveAllEntries(Predicate<IManifestDBEntry> match);
    }
}
