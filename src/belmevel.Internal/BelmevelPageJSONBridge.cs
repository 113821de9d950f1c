/*
 * Converts page cache infos to and from JSON objects with the keys id, version, zip_url and
 * zip_last_modified. Writing skips null entries and leaves out the time when it is unset. Reading
 * accepts a string or a number for each text field, parses the time with DateTime.TryParse, and
 * keeps the constructor defaults for anything missing, empty or unparseable. Null or empty input
 * gives an empty array or null object rather than an exception from these methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenvoro.Content.ARP;

namespace belmevel.Internal
{
    public class BelmevelPageJSONBridge
    {
		#region Static

        public static string CacheInfosToJSON(IBelmevelPageCacheInfo[] infos)
        {
	        JSONObject jsonObj = PerformJSONFromCacheInfos(infos);
	        // A null array still serializes as an empty JSON array, so readers always receive an
	        // array.
	        return jsonObj == null ? new JSONObject(JSONObject.Type.ARRAY).ToString() : jsonObj.ToString();
        }

        public static string CacheInfoToJSON(IBelmevelPageCacheInfo info)
        {
	        JSONObject jsonObj = PerformJSONFromCacheInfo(info);
	        // A null info gives an empty string, which JSONToCacheInfo in turn reads back as null.
	        return jsonObj == null ? string.Empty : jsonObj.ToString();
        }

        public static BelmevelPageCacheInfo[] JSONToCacheInfos(string jsonStr)
        {
	        // An empty or null string gives an empty result array rather than null.
	        return PerformJSONToCacheInfos(string.IsNullOrEmpty(jsonStr) ? null : new JSONObject(jsonStr));
        }

        public static BelmevelPageCacheInfo JSONToCacheInfo(string jsonStr)
        {
	        if (string.IsNullOrEmpty(jsonStr))
	        {
		        return null;
	        }

	        return PerformJSONToCacheInfo(new JSONObject(jsonStr));
        }

        private static BelmevelPageCacheInfo[] PerformJSONToCacheInfos(JSONObject jsonObj)
        {
	        if (jsonObj == null)
	        {
				return new BelmevelPageCacheInfo[0];
	        }

			List<BelmevelPageCacheInfo> infos = new List<BelmevelPageCacheInfo>();

			// Input that is not an array yields an empty result, even when it is a single valid
			// object.
			if (jsonObj.IsArray)
			{
				for (int i = 0; i < jsonObj.Count; i++)
				{
					BelmevelPageCacheInfo info = PerformJSONToCacheInfo(jsonObj[i]);
					if (info != null)
					{
						infos.Add(info);
					}
				}
			}

			return infos.ToArray();
        }

        private static JSONObject PerformJSONFromCacheInfos(IBelmevelPageCacheInfo[] infos)
        {
	        if (infos == null)
	        {
		        return null;
	        }

	        JSONObject jsonObj = new JSONObject(JSONObject.Type.ARRAY);

	        for (int i = 0; i < infos.Length; i++)
	        {
				if (infos[i] != null)
				{
					jsonObj.Add(PerformJSONFromCacheInfo(infos[i]));
				}
	        }

	        return jsonObj;
        }

        private static BelmevelPageCacheInfo PerformJSONToCacheInfo(JSONObject jsonObj)
        {
			if (jsonObj == null)
			{
				return null;
			}

			BelmevelPageCacheInfo info = new BelmevelPageCacheInfo();
			JSONObject val;
			string id = null, version = null, zipUrl = null;
			DateTime? zipLastModified = null;
			DateTime time;

			if ((val = jsonObj.GetField("id")) != null)
			{
				if (val.IsString)
				{
					id = val.str;
				}
				else if (val.IsNumber)
				{
					// A numeric id is stored as its ToString text, so 42 becomes "42".
					id = val.n.ToString();
				}
			}
			if ((val = jsonObj.GetField("version")) != null)
			{
				if (val.IsString)
				{
					version = val.str;
				}
				else if (val.IsNumber)
				{
					version = val.n.ToString();
				}
			}
			if ((val = jsonObj.GetField("zip_url")) != null)
			{
				if (val.IsString)
				{
					zipUrl = val.str;
				}
				else if (val.IsNumber)
				{
					zipUrl = val.n.ToString();
				}
			}
			// A missing, non-string or unparseable time leaves LastModifiedTime null, which makes
			// the downloader always fetch that page.
			if ((val = jsonObj.GetField("zip_last_modified")) != null && val.IsString && DateTime.TryParse(val.str, out time))
			{
				zipLastModified = time;
			}

			// Empty values never overwrite, so absent fields stay as the constructor's empty
			// strings.
			if (!string.IsNullOrEmpty(id))
			{
				info.ID = id;
			}
			if (!string.IsNullOrEmpty(version))
			{
				info.Version = version;
			}
			if (!string.IsNullOrEmpty(zipUrl))
			{
				info.ZipUrl = zipUrl;
			}
			if (zipLastModified != null)
			{
				info.LastModifiedTime = zipLastModified;
			}

			return info;
        }

        private static JSONObject PerformJSONFromCacheInfo(IBelmevelPageCacheInfo info)
        {
	        if (info == null)
	        {
				return null;
	        }

	        JSONObject jsonObj = new JSONObject();

	        jsonObj.AddField("id", info.ID);
	        jsonObj.AddField("version", info.Version);
	        jsonObj.AddField("zip_url", info.ZipUrl);
	        if (info.LastModifiedTime != null)
	        {
		        // The "r" pattern labels the text GMT without converting the value, and it drops
		        // fractions of a second.
		        jsonObj.AddField("zip_last_modified", info.LastModifiedTime.Value.ToString("r"));
	        }

	        return jsonObj;
        }

		#endregion
    }
}
