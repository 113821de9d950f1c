/*
 * Stores channel entries as JSON under RootDir/channel through a FileSystemDataBridge that is
 * built on first use. ChannelDB handles queries, saves and removals, and ChannelDBEntry converts
 * entries to and from JSON. It also tracks when each channel was last loaded: UpdateLastLoadedTime
 * writes a new time through Save, and FindLastLoadedEntry picks the most recent one. Times are
 * serialized as UTC tick strings and read back as UTC.
 */
using System;
using System.Collections.Generic;
using Zenvoro.Content;
using Brilarex.Data;

namespace belmevel.Internal
{
	/// <summary>
	/// Implementation of IChannelDB
	/// </summary>
	public class ChannelDB : IChannelDB {

	private const string DB_NAME = "channel";

	private FileSystemDataBridge<IChannelDBEntry, ChannelDBEntry> cachedDB = null;

	public ChannelDB( string rootDir ) {
		RootDir = rootDir;
	}

	/// <summary>
	/// Built on first access, with its handlers registered before the root directory is set, so
	/// every member reading DB sees a configured bridge.
	/// </summary>
	private FileSystemDataBridge<IChannelDBEntry, ChannelDBEntry> DB {
		get {
			if( cachedDB == null ) {
				cachedDB = new FileSystemDataBridge<IChannelDBEntry,ChannelDBEntry>();
				cachedDB.SetLoadFromCacheStringHandler( new LoadObjectFromCacheStringDelegate<ChannelDBEntry>( ChannelDBEntryFromString ) );
				cachedDB.SetWriteToCacheStringHandler( new GenerateCacheStringDelegate<IChannelDBEntry>( ChannelDBEntryToString ) );
				cachedDB.DataBaseRootDir = string.Format( "{0}/{1}", RootDir, DB_NAME );
			}
			return cachedDB;
		}
	}

	public string RootDir { get; private set; }

	#region IChannelDB

	public bool HasEntry( string id ) {
		return DB.HasID( id );
	}

	public IChannelDBEntry FindEntry( string id ) {
		return DB.GetData( id );
	}

	public IChannelDBEntry[] All() {
		return DB.GetCachedData();
	}

	/// <summary>
	/// A null predicate returns everything; otherwise a copy of the cached entries is filtered.
	/// </summary>
	public IChannelDBEntry[] All( Predicate<IChannelDBEntry> match ) {
		if( match == null )
			return All();

		var f = new List<IChannelDBEntry>( All() );

		// Filter out only the data we want. Iterate backwards since we are removing
		for( int i = f.Count-1; i >= 0; --i ) {
			if( !match(f[i]) )
				f.RemoveAt(i);
		}

		return f.ToArray();
	}

	public bool Save( IChannelDBEntry entry ) {
		if( entry == null )
			return false;

		// The id is the storage key, so an entry without one throws instead of returning false.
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

	public int RemoveAllEntries( Predicate<IChannelDBEntry> match ) {
		// A null predicate removes nothing and returns 0.
		if( match != null )
			return PerformRemoveEntries( All(match) );

		return 0;
	}

	public DateTime? GetLastModifiedTimeUTC( string forID ) {
		var entry = DB.GetData( forID );
		if( entry == null )
			return null;

		// A local or unspecified time is returned as UTC; a missing time stays null.
		if( entry.LastModified.HasValue && entry.LastModified.Value.Kind != DateTimeKind.Utc )
			return entry.LastModified.Value.ToUniversalTime();
		return entry.LastModified;
	}

	/// <summary>
	/// Returns true only when the time actually changed and was saved. A missing entry or an equal
	/// value returns false without writing. Nullable equality treats two nulls as equal, so
	/// clearing a time that is already clear does nothing.
	/// </summary>
	public bool UpdateLastLoadedTime( string forID, DateTime? toVal ) {
		var entry = DB.GetData(forID);
		if( entry == null )
			return false;

		if( entry.LastLoadedTime == toVal )
			return false;

		entry.LastLoadedTime = toVal;
		if( !Save( entry ) )
			return false;

		return true;
	}

	public IChannelDBEntry FindLastLoadedEntry() {
		// Only entries that have a LastLoadedTime take part; if there are none, the result is
		// null.
		var channels = DB.GetCachedData( e => e.LastLoadedTime.HasValue );
		if( channels.Length == 0 )
			return null;

		var answer = channels[0];
		// Compares raw ticks and keeps the first of equal times, because only a strictly larger
		// value replaces the answer. Example: times of 10, 30 and 30 ticks pick the second entry.
		for( int i = 1; i < channels.Length; ++i )
			if( channels[i].LastLoadedTime.Value.Ticks > answer.LastLoadedTime.Value.Ticks )
				answer = channels[i];

		return answer;
	}

	#endregion

	#region Data Bridge Handlers

	private string ChannelDBEntryToString( IChannelDBEntry entry ) {
		// ToJSON needs a ChannelDBEntry, so other implementations are copied first; a null entry
		// is written as an empty string.
		var e = entry as ChannelDBEntry;
		if( e == null && entry != null )
			e = new ChannelDBEntry( entry );

        return e == null ? string.Empty : e.ToJSON().Print();
	}

	private ChannelDBEntry ChannelDBEntryFromString( string str ) {
        var entry = ChannelDBEntry.FromJSON( new JSONObject(str) );
		// LastModified is forced into UTC after parsing; LastLoadedTime is kept as FromJSON made
		// it.
		if( entry != null
			&& entry.LastModified != null && entry.LastModified.Value.Kind != DateTimeKind.Utc )
			entry.LastModified = entry.LastModified.Value.ToUniversalTime();
		return entry;
	}
	#endregion

	#region Helpers

	private int PerformRemoveEntries( IChannelDBEntry[] entries ) {
		int removed = 0;

		// Null arrays and null items are skipped, and only successful removals are counted.
		if( entries != null )
			for( int i = 0; i < entries.Length; ++i )
				if( entries[i] != null && Remove( entries[i].ID ) )
					++removed;

		return removed;
	}

	#endregion
}

/// <summary>
/// Our Channel DB data entry
/// </summary>
public class ChannelDBEntry : IChannelDBEntry {

	private const string kChannelDBID = "id";
	private const string kChannelVersion = "version";
	private const string kChannelManifestID = "manifest_id";
	private const string kChannelName = "name";
	private const string kChannelLastModified = "last_modified";
	private const string kChannelLastLoadedTime = "last_loaded_time";
	private const string kChannelSceneIDs = "scene_ids";

	public ChannelDBEntry() {
		ID = null;
		Name = null;
		Version = null;
		SceneIDs = null;
		ManifestID = null;
		LastModified = null;
		LastLoadedTime = null;
	}

	/// <summary>
	/// Copies every field; SceneIDs keeps the same array instance rather than a copy. A null source
	/// leaves every property at its default.
	/// </summary>
	public ChannelDBEntry( IChannelDBEntry other ) {
		if( other != null ) {
			ID = other.ID;
			Name = other.Name;
			Version = other.Version;
			SceneIDs = other.SceneIDs;
			ManifestID = other.ManifestID;
			LastModified = other.LastModified;
			LastLoadedTime = other.LastLoadedTime;
		}
	}

    public string ID { get; set; }
    public string Name { get; set; }
    public IMajMinBuildInfo Version { get; set; }
    public string[] SceneIDs { get; set; }
	public string ManifestID { get; set; }
    public DateTime? LastModified { get; set; }
	public DateTime? LastLoadedTime { get; set; }

	public static ChannelDBEntry FromJSON( JSONObject json ) {
        var entry = new ChannelDBEntry();

		JSONObject id = json.GetField(kChannelDBID),
            version = json.GetField(kChannelVersion),
			manifestID = json.GetField(kChannelManifestID),
			name = json.GetField(kChannelName);
		
		if( id != null && id.IsString)
			entry.ID = id.str;

		if( version != null && version.IsString ) {
			MajMinBuildInfo bi;
			if( MajMinBuildInfo.TryParse( version.str, out bi ) )
				entry.Version = bi;
		}

		if( manifestID != null && manifestID.IsString )
			entry.ManifestID = manifestID.str;

		if( name != null && name.IsString )
			entry.Name = name.str;

        JSONObject j;
		if( ( j = json.GetField(kChannelLastModified) ) != null ) {
			if( j.IsString ) {
				long t;
				DateTime dt;

				// A digit string is read as UTC ticks, the format ToJSON writes. Other strings go
				// through DateTime.TryParse and are converted to UTC, and values that are not
				// strings are ignored.
				if( long.TryParse( j.str, out t ) ) {
					entry.LastModified = new DateTime( t, DateTimeKind.Utc );
				} else if( DateTime.TryParse( j.str, out dt ) ) {
					entry.LastModified = dt.ToUniversalTime();
				}
			}
        }
        // Follows the same parsing rules as last_modified.
        if( ( j = json.GetField(kChannelLastLoadedTime) ) != null ) {
			if( j.IsString ) {
				long t;
				DateTime dt;

				if( long.TryParse( j.str, out t ) ) {
					entry.LastLoadedTime = new DateTime( t, DateTimeKind.Utc );
				} else if( DateTime.TryParse( j.str, out dt ) ) {
					entry.LastLoadedTime = dt.ToUniversalTime();
				}
			}
        }

		// Only string elements are kept. If the field exists but holds no strings, SceneIDs stays
		// null rather than becoming an empty array.
		if( ( j = json.GetField(kChannelSceneIDs) ) != null ) {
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
				entry.SceneIDs = arr.ToArray();
        }

		return entry;
	}

	public static JSONObject ToJSON( ChannelDBEntry entry ) {
		var entryJSON = new JSONObject();

		// id is always written, even when it is null; the other fields are written only when set.
		entryJSON.AddField( kChannelDBID, entry.ID );

		if( entry.Version != null )
			entryJSON.AddField( kChannelVersion, entry.Version.ToString() );

		if( entry.ManifestID != null )
			entryJSON.AddField( kChannelManifestID, entry.ManifestID );

		if( entry.Name != null )
			entryJSON.AddField( kChannelName, entry.Name );

        if( entry.LastModified != null ) {
            var ts = entry.LastModified.Value;

            if( ts.Kind != DateTimeKind.Utc )
                ts = ts.ToUniversalTime();
            entryJSON.AddField( kChannelLastModified, ts.Ticks.ToString() );
        }
        if( entry.LastLoadedTime != null ) {
            var ts = entry.LastLoadedTime.Value;

            if( ts.Kind != DateTimeKind.Utc )
                ts = ts.ToUniversalTime();
            entryJSON.AddField( kChannelLastLoadedTime, ts.Ticks.ToString() );
        }

		// Null scene ids are dropped before writing.
		if( entry.SceneIDs != null ) {
			var a = new JSONObject();
			foreach( var si in entry.SceneIDs )
				if( si != null )
					a.Add( si );
			entryJSON.AddField( kChannelSceneIDs, a );
		}

		return entryJSON;
	}

	public JSONObject ToJSON() {
		return ToJSON( this );
	}
}

}
