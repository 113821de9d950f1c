/*
 * Keeps one group's string keys and values in memory, in the order keys were first set, and
 * round-trips them through a single PlayerPrefs string. The constructor calls Rollback, so a new
 * bridge starts with what was last saved, and SetValue, RemoveKey and DeleteAllKeys change only
 * memory until Save.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenvoro.Content.Cache {
	/// <summary>
	/// The prefs of one group, kept in PlayerPrefs under the group's name as a JSON array of
	/// [key, value] pairs. Changes stay in memory until Save; Rollback drops them.
	/// </summary>
	public class PlayerPrefsBridge : IPrefsBridge {

		/// <summary>
		/// Fixes the order that Save and GetAllKeys follow; values holds the same keys, so the two
		/// change together.
		/// </summary>
		private readonly List<string> keys = new List<string>();
		private readonly Dictionary<string, string> values = new Dictionary<string, string>();

		public PlayerPrefsBridge( string group ) {
			Group = group;
			Rollback();
		}

		public string Group { get; private set; }

		public bool HasValue( string forKey ) {
			return values.ContainsKey( forKey );
		}

		public void SetValue( string forKey, string val ) {
			if( !values.ContainsKey( forKey ) )
				keys.Add( forKey );
			// A null value is stored as the empty string, so Save never writes a null.
			values[forKey] = val ?? string.Empty;
		}

		public string GetValue( string forKey ) {
			return GetValue( forKey, string.Empty );
		}

		public string GetValue( string forKey, string defaultVal ) {
			string val;
			return values.TryGetValue( forKey, out val ) ? val : defaultVal;
		}

		public bool RemoveKey( string key ) {
			keys.Remove( key );
			return values.Remove( key );
		}

		public string[] GetAllKeys() {
			return keys.ToArray();
		}

		public void DeleteAllKeys() {
			keys.Clear();
			values.Clear();
		}

		public void Rollback() {
			DeleteAllKeys();

			var stored = new JSONObject( PlayerPrefs.GetString( Group, string.Empty ) );
			for( int i = 0; i < stored.Count; ++i ) {
				var pair = stored[i];
				// Entries that are not exactly two strings are skipped; a repeated key keeps its
				// first position and its last value.
				if( pair.Count == 2 && pair[0].IsString && pair[1].IsString )
					SetValue( pair[0].str, pair[1].str );
			}
		}

		public void Save() {
			var stored = new JSONObject( JSONObject.Type.ARRAY );
			foreach( var key in keys ) {
				var pair = new JSONObject( JSONObject.Type.ARRAY );
				pair.Add( key );
				pair.Add( values[key] );
				stored.Add( pair );
			}

			PlayerPrefs.SetString( Group, stored.Print() );
			PlayerPrefs.Save();
		}
	}
}
