/*
 * Declares a local store of channel entries, each referring to its scenes and manifest by ID. It
 * offers lookup, save and removal by ID or predicate, and records when each channel was last
 * loaded so that the most recent one can be found.
 */
using eldalio.Operations;
using UnityEngine;
using belmevel.Internal;
using Zenvoro.Content;
using Zenvoro.Content.Cache;
using System;

namespace belmevel.Internal {
	public interface IChannelDBEntry {
		string ID { get; }

		string Name { get; }

		IMajMinBuildInfo Version { get; }

		string[] SceneIDs { get; }

		string ManifestID { get; }

		DateTime? LastModified { get; }

		DateTime? LastLoadedTime { get; }
	}

	public interface IChannelDB {
		bool HasEntry(string id);

		DateTime? GetLastModifiedTimeUTC(string id);

		IChannelDBEntry FindEntry(string id);

		IChannelDBEntry[] All();

		IChannelDBEntry[] All(Predicate<IChannelDBEntry> match);

		bool Save(IChannelDBEntry entry);

		bool Remove(string id);

		int RemoveAll();

		int RemoveAllEntries(Predicate<IChannelDBEntry> match);

		IChannelDBEntry FindLastLoadedEntry();

		bool UpdateLastLoadedTime(string forID, DateTime? toVal);
	}
}
