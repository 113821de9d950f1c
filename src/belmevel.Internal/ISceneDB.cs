/*
 * Store of scene entries keyed by ID, with the same members as the manifest store: lookup,
 * last-modified query, listing, saving, and removal that reports a count.
 */
using System;

using UnityEngine;


using eldalio.Misc;

using Zenvoro.Content;

namespace belmevel.Internal
{
    public interface ISceneDB
    {
        bool HasEntry(string id);
        DateTime? GetLastModifiedTimeUTC(string id);
        ISceneDBEntry FindEntry(string id);
        ISceneDBEntry[] All();
        ISceneDBEntry[] All(Predicate<ISceneDBEntry> match);
        bool Save(ISceneDBEntry entry);
        bool Remove(string id);
        int RemoveAll();
        int RemoveAllEntries(Predicate<ISceneDBEntry> match);
    }
}
