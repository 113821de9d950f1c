/*
 * Stores ARP file entries as JSON strings under RootDir/arp through a FileSystemDataBridge that is
 * built on first use. ARPFileDB handles queries, saves and removals, and ARPFileDBEntry converts
 * each entry to and from JSON. When a save asks to update files, the entry's files are handed to
 * the bridge and its Path is rewritten to start with a marker. FindEntry later swaps that marker
 * back for the entry's data directory in the bridge. Saves and removals raise EntrySavedEvent and
 * EntryRemovedEvent after the bridge has changed, and times are kept in UTC and written as tick
 * counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Zenvoro.Content;
using Brilarex.Data;

namespace belmevel.Internal
{
	/// <summary>
	/// Implementation of IARPFileDB
	/// </summary>
	public class ARPFileDB : IARPFileDB {

	private const string DB_NAME = "arp";

	private FileSystemDataBridge<IARPFileDBEntry, ARPFileDBEntry> cachedDB = null;
	private IARPFileDBEntryDelegate entrySaved;
	private IARPFileDBEntryIDDelegate entryRemoved;
	/// <summary>
	/// Marker stored at the start of Path once files were handed to the bridge. FindEntry replaces
	/// it with the entry's data directory, so stored paths stay relative to wherever that directory
	/// is.
	/// </summary>
	private readonly string relDirReplaceText = "<::REL_DIR::>";

	public ARPFileDB( string rootDir ) {
		RootDir = rootDir;
	}

	public event IARPFileDBEntryDelegate EntrySavedEvent {
		// Synchronized accessors lock on this instance, so handlers added or removed from several
		// threads are not lost.
		[MethodImpl(MethodImplOptions.Synchronized)]
		add {
			entrySaved += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove {
			entrySaved -= value;
		}
	}

	public event IARPFileDBEntryIDDelegate EntryRemovedEvent {
		[MethodImpl(MethodImplOptions.Synchronized)]
		add {
			entryRemoved += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove {
			entryRemoved -= value;
		}
	}

	/// <summary>
	/// Built on first access. The load and write handlers are registered and the root directory is
	/// set before any query runs, so every member that reads DB gets a configured bridge.
	/// </summary>
	private FileSystemDataBridge<IARPFileDBEntry, ARPFileDBEntry> DB {
		get {
			if( cachedDB == null ) {
				cachedDB = new FileSystemDataBridge<IARPFileDBEntry,ARPFileDBEntry>();
				cachedDB.SetLoadFromCacheStringHandler( new LoadObjectFromCacheStringDelegate<ARPFileDBEntry>( ARPFileDBEntryFromString ) );
				cachedDB.SetWriteToCacheStringHandler( new GenerateCacheStringDelegate<IARPFileDBEntry>( ARPFileDBEntryToString ) );
				cachedDB.DataBaseRootDir = string.Format( "{0}/{1}", RootDir, DB_NAME );
			}
			return cachedDB;
		}
	}

	public string RootDir { get; private set; }

	#region IARPFileDB

	public bool HasFiles( string id ) {
		return DB.HasFiles( id );
	}

	public IARPFileDBEntry FindEntry( string id ) {
		var entry = DB.GetData( id );
		// Example: a stored Path made of the marker, a separator and "a.png" comes back as the
		// entry's data directory followed by the separator and "a.png". Paths without the marker,
		// and missing entries, are returned as they are.
		if( entry != null
			&& entry.Path != null && entry.Path.StartsWith( relDirReplaceText ) )
			entry.Path = DB.GetDataDirectory( id ) + entry.Path.Substring( relDirReplaceText.Length );
		return entry;
	}

	public IARPFileDBEntry[] All() {
		// Each cached entry is fetched again through FindEntry, so marker paths are expanded in
		// this result too.
		return Array.ConvertAll( DB.GetCachedData(), e => FindEntry( e.ID ) );
	}

	public IARPFileDBEntry[] All( Predicate<IARPFileDBEntry> match ) {
		if( match == null )
			return All();

		var f = new List<IARPFileDBEntry>( All() );

		// Filter out only the data we want. Iterate backwards since we are removing
		for( int i = f.Count-1; i >= 0; --i ) {
			if( !match(f[i]) )
				f.RemoveAt(i);
		}

		return f.ToArray();
	}

	public bool Save( IARPFileDBEntry entry ) {
		return Save(entry, false, false);
	}

	public bool Save( IARPFileDBEntry entry, bool updateFiles, bool copy ) {
		if( entry == null )
			return false;

		// Works on a copy, so the Path rewrite in PerformSave never changes the caller's object.
		var e = new ARPFileDBEntry( entry );

		return PerformSave( e, updateFiles, copy );
	}

	public bool Remove( string id ) {
		// The removed event fires only when the id existed, and only after the bridge has dropped
		// it.
		if( DB.HasID( id ) ) {
			DB.DropID( id );
			RaiseEntryRemovedEvent( id );
			return true;
		}

		return false;
	}

	public int RemoveAll() {
		return PerformRemoveEntries( All() );
	}

	public int RemoveAllEntries( Predicate<IARPFileDBEntry> match ) {
		// A null predicate removes nothing and returns 0, unlike All, where null means every
		// entry.
		if( match != null )
			return PerformRemoveEntries( All(match) );

		return 0;
	}

	public long FileSize( string id ) {
		return DB.GetFileSize( id );
	}

	public bool LastModifiedTimeIsUpToDate( string id, DateTime other ) {
		// If file is noe there, then its definitely not up to date
		if( !DB.HasID( id ) )
			return false;

		DateTime date;
		var lastModifiedTime = GetLastModifiedTimeUTC( id );

		// Not there... weird, but ok
		if( !lastModifiedTime.HasValue )
			return false;

		date = lastModifiedTime.Value;

		// Normalize date times
		if( other.Kind != DateTimeKind.Utc )
			other = other.ToUniversalTime();
		if( date.Kind != DateTimeKind.Utc )
			date = date.ToUniversalTime();

		// Remove ticks beyond the ability of the JSON serializer to utilize..
		other = other.AddTicks( -( other.Ticks % TimeSpan.TicksPerSecond ) );
		date = date.AddTicks( -( date.Ticks % TimeSpan.TicksPerSecond ) );

		// If db item is newer, then we are up to date
		return other <= date;
	}

	public DateTime? GetLastModifiedTimeUTC( string forID ) {
		var entry = DB.GetData( forID );
		if( entry == null )
			return null;

		// A stored local or unspecified time is returned as UTC; a missing LastModified comes back
		// as null.
		if( entry.LastModified.HasValue && entry.LastModified.Value.Kind != DateTimeKind.Utc )
			return entry.LastModified.Value.ToUniversalTime();
		return entry.LastModified;
	}

	#endregion

	#region Data Bridge Handlers

	private string ARPFileDBEntryToString( IARPFileDBEntry entry ) {
		var e = ARPFileDBEntry.ToJSON( entry );
        // A null JSON result is written as an empty string.
        return e == null ? string.Empty : e.Print();
	}

	private ARPFileDBEntry ARPFileDBEntryFromString( string str ) {
        var entry = ARPFileDBEntry.FromJSON( new JSONObject(str) );
		// LastModified is forced into UTC after parsing.
		if( entry != null
			&& entry.LastModified != null && entry.LastModified.Value.Kind != DateTimeKind.Utc )
			entry.LastModified = entry.LastModified.Value.ToUniversalTime();
		return entry;
	}
	#endregion

	#region Helpers

	private bool PerformSave( ARPFileDBEntry entry, bool updateFiles, bool copy ) {
		if( entry == null )
			return false;

		// The id is the bridge key, so a missing one throws instead of returning false.
		if( string.IsNullOrEmpty(entry.ID) )
			throw new ArgumentException( "Entry does not have an id", "entry" );

		// When updateFiles is false, Path is stored exactly as given and the bridge's files are
		// left alone.
		if( updateFiles ) {
			// An empty or null Path drops any files the bridge holds for this id.
			if( !string.IsNullOrEmpty( entry.Path ) ) {
				// A directory's contents go to the bridge and Path becomes the bare marker. A
				// single file is handed over alone and Path becomes the marker, a separator and
				// its file name, so C:/in/a.png is stored as the marker plus separator plus a.png.
				if( Directory.Exists( entry.Path ) ) {
					DB.SetFilesFromDirectory( entry.ID, string.Empty, copy, entry.Path );
					entry.Path = relDirReplaceText;
				} else {
					DB.SetFiles(entry.ID, string.Empty, copy, new [] {entry.Path});
					entry.Path = relDirReplaceText + Path.DirectorySeparatorChar + Path.GetFileName(entry.Path);
				}
			} else
				DB.DropFiles( entry.ID );
		}

		// Stored after any path rewrite, so the saved JSON holds the marker form, and the saved
		// event receives that rewritten copy.
		DB.Set( entry.ID, entry );
		RaiseEntrySavedEvent( entry );
		return true;
	}

	private int PerformRemoveEntries( IARPFileDBEntry[] entries ) {
		// Counts only the entries that Remove actually dropped; a null array and null items are
		// skipped.
		int removed = 0;

		if( entries != null )
			for( int i = 0; i < entries.Length; ++i )
				if( entries[i] != null && Remove( entries[i].ID ) )
					++removed;

		return removed;
	}

	private void RaiseEntrySavedEvent( IARPFileDBEntry entry ) {
		if( entrySaved != null )
			entrySaved( entry );
	}

	private void RaiseEntryRemovedEvent( string entryId ) {
		if( entryRemoved != null )
			entryRemoved( entryId );
	}

	#endregion
}

/// <summary>
/// Our ARP file DB data entry
/// </summary>
public class ARPFileDBEntry : IARPFileDBEntry {

	/// <summary>
	/// JSON field names. Renaming one makes entries already stored lose that field when they are
	/// loaded.
	/// </summary>
	private const string kARPFileDBID = "id";
	private const string kARPVersion = "version";
	private const string kARPPath = "path";
	private const string kARPLastModified = "last_modified";
	private const string kARPItemType = "item_type";

	public ARPFileDBEntry() {
		ID = null;
		Version = null;
		ItemType = ARPFileDBEntryType.Unknown;
		Path = null;
		LastModified = null;
	}

	/// <summary>
	/// Copies every field; a null source leaves each property at its type default.
	/// </summary>
	public ARPFileDBEntry( IARPFileDBEntry other ) {
		if( other != null ) {
			ID = other.ID;
			Version = other.Version;
			ItemType = other.ItemType;
			Path = other.Path;
			LastModified = other.LastModified;
		}
	}

    public string ID { get; set; }
    public IMajMinBuildInfo Version { get; set; }
    public ARPFileDBEntryType ItemType { get; set; }
    public DateTime? LastModified { get; set; }
	public string Path { get; set; }

	/// <summary>
	/// Missing or wrongly typed fields are skipped and keep their constructor defaults, and a
	/// version that fails to parse leaves Version null.
	/// </summary>
	public static ARPFileDBEntry FromJSON( JSONObject json ) {
        var entry = new ARPFileDBEntry();

		JSONObject id = json.GetField(kARPFileDBID),
            version = json.GetField(kARPVersion),
            path = json.GetField(kARPPath);
		
		if( id != null && id.IsString )
			entry.ID = id.str;

		if( version != null && version.IsString ) {
			MajMinBuildInfo bi;
			if( MajMinBuildInfo.TryParse( version.str, out bi ) )
				entry.Version = bi;
		}

		if( path != null && path.IsString )
			entry.Path = path.str;

        JSONObject j;
		if( ( j = json.GetField(kARPLastModified) ) != null ) {
			if( j.IsString ) {
				long t;
				DateTime dt;

				// A string of digits is read as UTC ticks, the form ToJSON writes. Any other
				// string is tried as date text and converted to UTC, and a value that is not a
				// string is ignored.
				if( long.TryParse( j.str, out t ) ) {
					entry.LastModified = new DateTime( t, DateTimeKind.Utc );
				} else if( DateTime.TryParse( j.str, out dt ) ) {
					entry.LastModified = dt.ToUniversalTime();
				}
			}
        }

		if( ( j = json.GetField(kARPItemType) ) != null ) {
			if( j.IsString ) {
				// A name that does not parse leaves ItemType at Unknown.
				try {
					entry.ItemType = (ARPFileDBEntryType)System.Enum.Parse( typeof(ARPFileDBEntryType), j.str );
				} catch {}
			}
			else if( j.IsNumber ) {
				// A number is accepted only if it matches a defined member; otherwise ItemType
				// stays Unknown.
				var i = (ARPFileDBEntryType)((int)j.n);
				if( Enum.IsDefined( typeof(ARPFileDBEntryType), i ) )
					entry.ItemType = i;
			}
		}

		return entry;
	}

	public static JSONObject ToJSON( IARPFileDBEntry entry ) {
		var entryJSON = new JSONObject();
		// id is always written, even when it is null; Path, Version and LastModified are written
		// only when set.
		entryJSON.AddField( kARPFileDBID, entry.ID );

		if( entry.Path != null )
			entryJSON.AddField( kARPPath, entry.Path );

		if( entry.Version != null )
			entryJSON.AddField( kARPVersion, entry.Version.ToString() );

        if( entry.LastModified != null ) {
            var ts = entry.LastModified.Value;

            if( ts.Kind != DateTimeKind.Utc )
                ts = ts.ToUniversalTime();
            // Written as a tick-count string, so the full precision comes back through FromJSON.
            entryJSON.AddField( kARPLastModified, ts.Ticks.ToString() );
        }

        // ItemType is written by name, which FromJSON reads back with Enum.Parse.
        entryJSON.AddField( kARPItemType, entry.ItemType.ToString() );

		return entryJSON;
	}

	public JSONObject ToJSON() {
		return ToJSON( this );
	}
}

}
