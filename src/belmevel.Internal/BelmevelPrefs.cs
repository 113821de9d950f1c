/*
 * Stores a single API key string through a prefs bridge named belmevelPrefs. Each write is saved
 * at once, and reading a missing key returns the empty-string default.
 */
using UnityEngine;

namespace belmevel.Internal
{
	public class BelmevelPrefs : IBelmevelPrefs
	{
		private Zenvoro.Content.Cache.IPrefsBridge PrefsBridge = new Zenvoro.Content.Cache.PlayerPrefsBridge("belmevelPrefs");

		private static readonly string Key_VuforiaAPIKey = "vuf_api_key";
		public string VuforiaAPIKey
		{
			get { return GetValue(Key_VuforiaAPIKey); }
			set { SetValue(Key_VuforiaAPIKey, value); }
		}

		private void SetValue(string key, string value)
		{
			PrefsBridge.SetValue(key, value);
			PrefsBridge.Save();
		}

		private string GetValue(string key, string defaultValue = "")
		{
			return PrefsBridge.GetValue(key, defaultValue);
		}
	}
}
