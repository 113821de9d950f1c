/*
 * Declares a local database of items, each with an ID, version, type, modification time and file
 * path. The database offers lookup, save, removal and size queries, and announces saved and
 * removed entries through events.
 */
using UnityEngine;
using Zenvoro.Content;
using Zenvoro.Content.Cache;
using System;

namespace belmevel.Internal {
	public enum ARPFileDBEntryType {
		Unknown = 0, Zip, Texture
	}

	public enum GalleryItemType {
		/// <summary>
		/// Numbering differs from ARPFileDBEntryType, where Unknown is 0, Zip is 1 and Texture is
		/// 2. Casting GalleryItemType.Texture (1) across would give Zip, not Texture.
		/// </summary>
		Unknown = -1, Texture = 1
	}

	public interface IARPFileDBEntry {
		string ID { get; }
		
		IMajMinBuildInfo Version { get; }
		
		ARPFileDBEntryType ItemType { get; }
		
		DateTime? LastModified { get; }
		
		string Path { get; }
	}

	public delegate void IARPFileDBEntryDelegate(IARPFileDBEntry entry);

	public delegate void IARPFileDBEntryIDDelegate(string entryId);

	public interface IARPFileDB {
		event IARPFileDBEntryDelegate EntrySavedEvent;

		event IARPFileDBEntryIDDelegate EntryRemovedEvent;

		bool HasFiles(string id);

		DateTime? GetLastModifiedTimeUTC(string id);

		IARPFileDBEntry FindEntry(string id);

		IARPFileDBEntry[] All();

		IARPFileDBEntry[] All(Predicate<IARPFileDBEntry> match);

		bool Save(IARPFileDBEntry entry);

		bool Save(IARPFileDBEntry entry, bool updateFiles, bool copy);

		bool Remove(string id);

		int RemoveAll();

		int RemoveAllEntries(Predicate<IARPFileDBEntry> match);

		long FileSize(string id);

		bool LastModifiedTimeIsUpToDate(string id, DateTime other);
	}
}
