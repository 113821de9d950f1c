/*
 * Stores manifest entries as JSON under RootDir/manifest through a FileSystemDataBridge that is
 * built on first use. ManifestDB offers lookup, filtering, saving and removal by id, and
 * ManifestDBEntry converts each entry to and from JSON. Each entry carries an override flag, an
 * optional version, a last modified time kept in UTC as a tick string, and a list of file ids.
 */
using System;
using System.Collections.Generic;
using Zenvoro.Content;
using Brilarex.Data;

namespace belmevel.Internal
{
	/// <summary>
	/// Implementation of IManifestDB
	/// </summary>
	public class ManifestDB : IManifestDB {
	
	private const string DB_NAME = "manifest";

	private FileSystemDataBridge<IManifestDBEntry, ManifestDBEntry> cachedDB = null;

	public ManifestDB( string rootDir ) {
		RootDir = rootDir;
	}

	/// <summary>
	/// Created on first use, with its load and write handlers registered before the root directory
	/// is set.
	/// </summary>
	private FileSystemDataBridge<IManifestDBEntry, ManifestDBEntry> DB {
		get {
			if( cachedDB == null ) {
				cachedDB = new FileSystemDataBridge<IManifestDBEntry,ManifestDBEntry>();
				cachedDB.SetLoadFromCacheStringHandler( new LoadObjectFromCacheStringDelegate<ManifestDBEntry>( ManifestDBEntryFromString ) );
				cachedDB.SetWriteToCacheStringHandler( new GenerateCacheStringDelegate<IManifestDBEntry>( ManifestDBEntryToString ) );
				cachedDB.DataBaseRootDir = string.Format( "{0}/{1}", RootDir, DB_NAME );
			}
			return cachedDB;
		}
	}

	public string RootDir { get; private set; }

	#region IManifestDB

	public bool HasEntry( string id ) {
		return DB.HasID( id );
	}

	public IManifestDBEntry FindEntry( string id ) {
		return DB.GetData( id );
	}

	public IManifestDBEntry[] All() {
		return DB.GetCachedData();
	}

	public IManifestDBEntry[] All( Predicate<IManifestDBEntry> match ) {
		if( match == null )
			return All();

		// Filters a copy of the cached entries; a null predicate returns them all.
		var f = new List<IManifestDBEntry>( All() );

		// Filter out only the data we want. Iterate backwards since we are removing
		for( int i = f.Count-1; i >= 0; --i ) {
			if( !match(f[i]) )
				f.RemoveAt(i);
		}

		return f.ToArray();
	}

	public bool Save( IManifestDBEntry entry ) {
		if( entry == null )
			return false;

		// An id is required as the storage key, and a missing one throws.
		if( string.IsNullOrEmpty(entry.ID) )
			throw new ArgumentException( "Entry does not have an id", "entry" );

		DB.Set( entry.ID, entry );

		return true;
	}

	public bool Remove( string id ) {
		if( DB.HasID( id ) ) {
			DB.DropID( id );
			return true;
		}

		return false;
	}

	public int RemoveAll() {
		return PerformRemoveEntries( All() );
	}

	public int RemoveAllEntries( Predicate<IManifestDBEntry> match ) {
		// A null predicate removes nothing and returns 0.
		if( match != null )
			return PerformRemoveEntries( All(match) );

		return 0;
	}

	public DateTime? GetLastModifiedTimeUTC( string forID ) {
		var entry = DB.GetData( forID );
		if( entry == null )
			return null;

		// Local or unspecified times are returned as UTC; a missing time stays null.
		if( entry.LastModified.HasValue && entry.LastModified.Value.Kind != DateTimeKind.Utc )
			return entry.LastModified.Value.ToUniversalTime();
		return entry.LastModified;
	}

	#endregion

	#region Data Bridge Handlers

	private string ManifestDBEntryToString( IManifestDBEntry entry ) {
        // ManifestDBEntry.ToJSON accepts any IManifestDBEntry, so no copy is made first.
        return ManifestDBEntry.ToJSON(entry).Print();
	}

	private ManifestDBEntry ManifestDBEntryFromString( string str ) {
        // Parses the cached text and makes LastModified UTC.
        var entry = ManifestDBEntry.FromJSON( new JSONObject(str) );
		if( entry != null
			&& entry.LastModified != null && entry.LastModified.Value.Kind != DateTimeKind.Utc )
			entry.LastModified = entry.LastModified.Value.ToUniversalTime();
		return entry;
	}
	#endregion

	#region Helpers

	private int PerformRemoveEntries( IManifestDBEntry[] entries ) {
		int removed = 0;

		// Null arrays and items are skipped, and only successful removals are counted.
		if( entries != null )
			for( int i = 0; i < entries.Length; ++i )
				if( entries[i] != null && Remove( entries[i].ID ) )
					++removed;

		return removed;
	}

	#endregion
}

/// <summary>
/// Our manifest DB data entry
/// </summary>
public class ManifestDBEntry : IManifestDBEntry {

	private const string kManifestDBID = "id";
	private const string kManifestVersion = "version";
	private const string kManifestIsOverride = "is_override";
	private const string kManifestLastModified = "last_modified";
	private const string kManifestFileIDs = "file_ids";

	public ManifestDBEntry() {
		ID = null;
		Version = null;
		IsOverride = false;
		LastModified = null;
		FileIDs = null;
	}

	/// <summary>
	/// Copies every field and shares the same FileIDs array; a null source leaves the defaults.
	/// </summary>
	public ManifestDBEntry( IManifestDBEntry other ) {
		if( other != null ) {
			ID = other.ID;
			Version = other.Version;
			IsOverride = other.IsOverride;
			LastModified = other.LastModified;
			FileIDs = other.FileIDs;
		}
	}

    public string ID { get; set; }
    public IMajMinBuildInfo Version { get; set; }
    public bool IsOverride { get; set; }
    public DateTime? LastModified { get; set; }
	public string[] FileIDs { get; set; }

	public static ManifestDBEntry FromJSON( JSONObject json ) {
        var entry = new ManifestDBEntry();

		JSONObject id = json.GetField(kManifestDBID),
            version = json.GetField(kManifestVersion),
			isOverride = json.GetField(kManifestIsOverride);
		
		if( id != null && id.IsString )
			entry.ID = id.str;

		if( version != null && version.IsString ) {
			MajMinBuildInfo bi;
			if( MajMinBuildInfo.TryParse( version.str, out bi ) )
				entry.Version = bi;
		}

		// is_override accepts a bool or a number, where any nonzero number means true; other types
		// keep false.
		if( isOverride != null
			&& ( isOverride.IsBool || isOverride.IsNumber ) )
			entry.IsOverride = isOverride.IsBool ? isOverride.b : isOverride.n != 0.0f;

        JSONObject j;
		if( ( j = json.GetField(kManifestLastModified) ) != null ) {
			if( j.IsString ) {
				long t;
				DateTime dt;

				// A digit string is read as UTC ticks; other strings are parsed as dates and
				// converted to UTC.
				if( long.TryParse( j.str, out t ) ) {
					entry.LastModified = new DateTime( t, DateTimeKind.Utc );
				} else if( DateTime.TryParse( j.str, out dt ) ) {
					entry.LastModified = dt.ToUniversalTime();
				}
			}
        }

		// Elements that are not strings are skipped; if none are strings, FileIDs stays null.
		if( ( j = json.GetField(kManifestFileIDs) ) != null ) {
			JSONObject a;
			List<string> arr = null;
			for(int i = 0; i < j.Count; ++i) {
				a = j[i];
				if( a.IsString ) {
					if( arr == null )
						arr = new List<string>();
					arr.Add(a.str);
				}
			}
			if( arr != null )
				entry.FileIDs = arr.ToArray();
        }

		return entry;
	}

	public static JSONObject ToJSON( IManifestDBEntry entry ) {
		var entryJSON = new JSONObject();
		entryJSON.AddField( kManifestDBID, entry.ID );
		// id and is_override are always written, while version, last_modified and file_ids are
		// written only when set, and null file ids are dropped.
		entryJSON.AddField( kManifestIsOverride, entry.IsOverride );

		if( entry.Version != null )
			entryJSON.AddField( kManifestVersion, entry.Version.ToString() );

        if( entry.LastModified != null ) {
            var ts = entry.LastModified.Value;

            if( ts.Kind != DateTimeKind.Utc )
                ts = ts.ToUniversalTime();
            entryJSON.AddField( kManifestLastModified, ts.Ticks.ToString() );
        }

		if( entry.FileIDs != null ) {
			var a = new JSONObject();
			foreach( var si in entry.FileIDs )
				if( si != null )
					a.Add( si );
			entryJSON.AddField( kManifestFileIDs, a );
		}

		return entryJSON;
	}

	public JSONObject ToJSON() {
		return ToJSON( this );
	}
}

}
