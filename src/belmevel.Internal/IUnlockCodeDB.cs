/*
 * Store of unlock code entries keyed by ID. Besides the members shared with the other stores, it
 * can remove an entry by name, and it has no last-modified query.
 */
using System;

using UnityEngine;


namespace belmevel.Internal
{
    public interface IUnlockCodeDB
    {
        bool HasEntry(string id);
        IUnlockCodeDBEntry FindEntry(string id);
        IUnlockCodeDBEntry[] All();
        IUnlockCodeDBEntry[] All(Predicate<IUnlockCodeDBEntry> match);
        bool Save(IUnlockCodeDBEntry entry);
        bool Remove(string id);
        bool RemoveForName(string name);
        int RemoveAll();
        int RemoveAllEntries(Predicate<IUnlockCodeDBEntry> match);
    }
}
