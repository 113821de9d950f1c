/*
 * Fetches a channel list from the URL in the auth details and turns the JSON reply into channel
 * and unlock-code cache records. The constructor hands the RequestChannelListLogic enumerator to
 * the base operation as curOp. Stepping it runs the text request while copying progress, then
 * parses the reply. On failure the logic sets ErrorCode before throwing; on success it sets None
 * and fills the data that Response packages once IsDone. The static FromJSON helpers read records
 * field by field, and each returns null when no ID was read.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenvoro.Content;

using eldalio.Operations;

namespace belmevel.Internal
{

	public class ChannelListRequestOp : SimpleOperation<IChannelListRequestOp>, IChannelListRequestOp
	{
		private IServerAuth authDetails;
		private ISyncUtil syncUtil;

		public string UnlockCode { get; private set; }
		public IChannelCacheInfo[] ChannelData { get; private set; }
		public ChannelListRequestErrorType ErrorCode { get; private set; }

		/// <summary>
		/// Returns null until IsDone; otherwise it builds a new response object on every read from
		/// the current values.
		/// </summary>
		public IChannelListResponse Response { get { if (!IsDone) return null; return new ChannelListResponse() { ErrorCode = this.ErrorCode, ErrorMsg = this.Error, ChannelData = this.ChannelData, UnlockCodeData = this.unlockCodeData, LegacyRequest = this.legacyRequest }; } }
		private UnlockCodeCacheInfo[] unlockCodeData { get; set; }
		/// <summary>
		/// Stays null until a successful parse. It is then true for a root-level reply and false
		/// for the unlock_codes format.
		/// </summary>
		private bool? legacyRequest = null;


		public ChannelListRequestOp(IServerAuth authDetails, ISyncUtil syncUtil)
		{
			ErrorCode = ChannelListRequestErrorType.Unknown;
			this.authDetails = authDetails;
			this.syncUtil = syncUtil;
			if (this.authDetails != null)
				UnlockCode = this.authDetails.UnlockCode;
			else
				UnlockCode = string.Empty;
			// An iterator body does not run until its first MoveNext, so the null-auth check below
			// fires when the operation is stepped, not here.
			curOp = RequestChannelListLogic();
		}


		private IEnumerator RequestChannelListLogic()
		{
			// Always true, so legacy replies with no channels are always rejected below.
			bool LEGACY_PARSE_FALLBACK_ENABLED = true;

			if (authDetails == null)
			{
				ErrorCode = ChannelListRequestErrorType.Unknown;
				throw new Exception("Failed to request channel list: no auth config provided.");
			}

			byte[] postData = null;
			// The method name is compared case-insensitively. Any value other than POST, or a
			// missing syncUtil, leaves postData null.
			string reqTypeUpper = authDetails.ChannelListRequestType.ToUpper();
			if (reqTypeUpper == "POST" && syncUtil != null)
			{
				var ucBridge = syncUtil.UnlockCodeBridge;
				var ucEntries = ucBridge.All();
				WWWForm postForm = new WWWForm();
				if (ucEntries.Length > 0)
				{
					// Names are joined as "A,B". If the join is empty, for example one entry with
					// an empty name, a lone comma is sent instead.
					string knownUnlockCodes = string.Join(",", ucEntries.Select(uc => uc.Name).ToArray());
					if (knownUnlockCodes.Length == 0)
						knownUnlockCodes = ",";
					postForm.AddField("known_unlock_codes", knownUnlockCodes);
				}
				postData = postForm.data;
			}
			var tOp = Zenvoro.Content.ARP.ARPDownloadHelper.CreateTextRequestOp(authDetails.ChannelListURL,true, postData);
			// Each step copies the request's progress and yields false; parsing starts only after
			// the request enumerator finishes.
			while(tOp.MoveNext())
			{
				curProgress = tOp.Progress;
				yield return false;
			}
			string error = tOp.Error;
			if (!string.IsNullOrEmpty(error))
			{
				ErrorCode = ChannelListRequestErrorType.Request;
				throw new Exception("Failed to request channel list: " + error);
			}
			string responseText = tOp.ResponseText;
			if (string.IsNullOrEmpty(responseText))
			{
				ErrorCode = ChannelListRequestErrorType.NoData;
				throw new Exception("Failed to request channel list: no data appears to have been returned by the server.");
			}
			ChannelCacheInfo[] parsedChannels;
			UnlockCodeCacheInfo[] unlockCodeInfos;
			bool? wasLegacyRequest;
			if (!ParseServerResponse(responseText, out parsedChannels, out unlockCodeInfos, out wasLegacyRequest))
			{
				ErrorCode = ChannelListRequestErrorType.ParseFail;
				throw new Exception("Failed to parse provided data: " + responseText);
			}
			// A legacy reply that is an empty array parses successfully but is rejected here; the
			// new format may return zero channels.
			if (wasLegacyRequest == true && LEGACY_PARSE_FALLBACK_ENABLED)
			{
				if (parsedChannels == null || parsedChannels.Length == 0)
				{
					ErrorCode = ChannelListRequestErrorType.NoData;
					throw new Exception("No channels found in data: " + responseText);
				}
			}
			if (parsedChannels == null)
				parsedChannels = new ChannelCacheInfo[0];

			// Legacy replies always arrive here with no unlock codes, so one is made from the
			// requested code. Code "ABC" with channels c1 and c2 gives ID "autogenid_ABC" listing
			// both.
			if (unlockCodeInfos == null || unlockCodeInfos.Length == 0)
			{
				UnlockCodeCacheInfo uc = new UnlockCodeCacheInfo();
				uc.ID = "autogenid_" + UnlockCode;
				uc.Name = UnlockCode;
				string[] ucChannelIDs = new string[parsedChannels.Length];
				for (int i = 0; i < ucChannelIDs.Length; i++)
					ucChannelIDs[i] = parsedChannels[i].ID;
				uc.ChannelIDs = ucChannelIDs;
				uc.LastModifiedTime = null;
				unlockCodeInfos = new UnlockCodeCacheInfo[] { uc };
			}
			unlockCodeData = unlockCodeInfos;

			legacyRequest = wasLegacyRequest;
			ErrorCode = ChannelListRequestErrorType.None;
			ChannelData = parsedChannels;
		}


		/// <summary>
		/// Returns false on empty text, null JSON, a missing required field or any entry that fails
		/// to parse; the outputs stay null then.
		/// </summary>
		private bool ParseServerResponse(string response, out ChannelCacheInfo[] channelInfos, out UnlockCodeCacheInfo[] ucInfos, out bool? wasLegacyRequest)
		{
			channelInfos = null;
			ucInfos = null;
			wasLegacyRequest = null;
			if (string.IsNullOrEmpty(response))
				return false;
			JSONObject baseJSON = new JSONObject(response);
			if (baseJSON.IsNull)
				return false;

			List<UnlockCodeCacheInfo> ucInfoList = new List<UnlockCodeCacheInfo>();
			List<ChannelCacheInfo> outputList = new List<ChannelCacheInfo>();

			// The format is detected by a raw substring search for "unlock_codes": with no space
			// before the colon, wherever it appears in the text.
			int ucChanneljsonFormat_New = response.Contains("\"unlock_codes\":") ? 1 : 0;
			bool legacy = ucChanneljsonFormat_New == 0;

			if (ucChanneljsonFormat_New == 1)
			{
				var ucField = baseJSON.GetField("unlock_codes");
				if (ucField == null || ucField.IsNull)
					return false;

				for (int i = 0; i < ucField.Count; i++)
				{
					var info = UnlockCodeCacheInfoFromJSON(ucField[i]);
					if (info != null)
						ucInfoList.Add(info);
				}

				// All or nothing: a single unlock code without an ID fails the whole parse.
				if (ucInfoList.Count != ucField.Count)
					return false;

				// In the new format channels come from the "channels" field; legacy replies use
				// the root itself.
				baseJSON = baseJSON.GetField("channels");
				if (baseJSON == null || baseJSON.IsNull)
					return false;
			}

			// An array must parse in full. A single object is treated as one channel and must
			// yield it.
			if (baseJSON.IsArray)
			{
				for (int i = 0; i < baseJSON.Count; i++)
				{
					var info = ChannelCacheInfoFromJSON(baseJSON[i], legacy);
					if (info != null)
						outputList.Add(info);
				}

				if (outputList.Count != baseJSON.Count)
					return false;
			}
			else
			{
				var info = ChannelCacheInfoFromJSON(baseJSON, legacy);
				if (info != null)
					outputList.Add(info);

				if (outputList.Count == 0)
					return false;
			}

			channelInfos = outputList.ToArray();
			ucInfos = ucInfoList.ToArray();
			wasLegacyRequest = legacy;

			return true;
		}


		#region STATIC_FUNCS
		public static ChannelCacheInfo ChannelCacheInfoFromJSON(JSONObject json)
		{
			return ChannelCacheInfoFromJSON(json, false);
		}

		public static ChannelCacheInfo ChannelCacheInfoFromJSON_Legacy(JSONObject json)
		{
			return ChannelCacheInfoFromJSON(json, true);
		}

		private static ChannelCacheInfo ChannelCacheInfoFromJSON(JSONObject json, bool legacy)
		{
			if (json == null || json.IsNull)
				return null;

			ChannelCacheInfo channelInfo = new ChannelCacheInfo();
			JSONObject data;

			// Short-circuit: id is read only when bundle_id is absent, so a non-string bundle_id
			// leaves ID unset even if id exists.
			if ((data = json.GetField("bundle_id")) != null || (data = json.GetField("id")) != null)
			{
				if (data.IsString)
					channelInfo.ID = data.str;
			}
			if ((data = json.GetField("name")) != null)
			{
				if (data.IsString)
					channelInfo.Name = data.str;
			}
			if ((data = json.GetField("version")) != null)
			{
				MajMinBuildInfo version;
				if (data.IsString && MajMinBuildInfo.TryParse(data.str, out version))
					channelInfo.Version = version;
			}
			if ((data = json.GetField("last_modified")) != null)
			{
				DateTime lmTime;
				// Unparseable dates leave the field unset; parsed ones are stored as UTC.
				if (data.IsString && DateTime.TryParse(data.str, out lmTime))
					channelInfo.LastModifiedTime = lmTime.ToUniversalTime();
			}
			if ((data = json.GetField("manifest")) != null)
			{
				if (data.IsObject)
				{
					channelInfo.Manifest = ManifestCacheInfoFromJSON(data);
				}
			}
			if ((data = json.GetField("scenes")) != null)
			{
				List<SceneCacheInfo> scenesList = new List<SceneCacheInfo>();
				if (data.IsArray)
				{
					for (int i = 0; i < data.Count; i++)
					{
						var info = SceneCacheInfoFromJSON(data[i], legacy);
						if (info != null)
							scenesList.Add(info);
					}
				}
				// Scenes without an ID are dropped silently, unlike top-level channels, and Scenes
				// stays unset when none survive.
				if (scenesList.Count > 0)
					channelInfo.Scenes = scenesList.ToArray();
			} 
			// For a legacy channel "news" with a url, the manifest and its single zip file both
			// get ID "override.g.news" and the channel's last-modified time.
			if (channelInfo.Manifest == null)
			{
				// No manifest: add our own using legacy field to do so.
				if (legacy && json.GetField("url") != null)
				{
					var manifestProxy = new ManifestCacheInfo();
					manifestProxy.ID = "override.g." + channelInfo.ID;
					manifestProxy.IsOverride = true;
					manifestProxy.LastModifiedTime = channelInfo.LastModifiedTime;
					var fileInfo = new ARPFileCacheInfo();
					fileInfo.ID = manifestProxy.ID;
					fileInfo.ItemType = ARPFileDBEntryType.Zip;
					fileInfo.Url = json.GetField("url").str;
					fileInfo.LastModifiedTime = channelInfo.LastModifiedTime;
					manifestProxy.Files = new IARPFileCacheInfo[] { fileInfo };
					channelInfo.Manifest = manifestProxy;
				}
			}
			// The ID is checked last; a null return is counted as a failure by
			// ParseServerResponse.
			if (string.IsNullOrEmpty(channelInfo.ID))
				return null;
			return channelInfo;
		}

		public static SceneCacheInfo SceneCacheInfoFromJSON(JSONObject json)
		{
			return SceneCacheInfoFromJSON(json, false);
		}

		public static SceneCacheInfo SceneCacheInfoFromJSON_Legacy(JSONObject json)
		{
			return SceneCacheInfoFromJSON(json, true);
		}

		public static SceneCacheInfo SceneCacheInfoFromJSON(JSONObject json, bool legacy)
		{
			if (json == null || json.IsNull)
				return null;

			SceneCacheInfo sceneInfo = new SceneCacheInfo();
			JSONObject data;

			if ((data = json.GetField("bundle_id")) != null || (data = json.GetField("id")) != null)
			{
				if (data.IsString)
					sceneInfo.ID = data.str;
			}
			if ((data = json.GetField("name")) != null)
			{
				if (data.IsString)
					sceneInfo.Name = data.str;
			}
			if ((data = json.GetField("version")) != null)
			{
				MajMinBuildInfo version;
				if (data.IsString && MajMinBuildInfo.TryParse(data.str, out version))
					sceneInfo.Version = version;
			}
			if ((data = json.GetField("last_modified")) != null)
			{
				DateTime lmTime;
				if (data.IsString && DateTime.TryParse(data.str, out lmTime))
					sceneInfo.LastModifiedTime = lmTime.ToUniversalTime();
			}
			if ((data = json.GetField("manifest")) != null)
			{
				if (data.IsObject)
				{
					sceneInfo.Manifest = ManifestCacheInfoFromJSON(data);
				}
			}

			if (sceneInfo.Manifest == null)
			{
				// No manifest: add our own using legacy field to do so.
				if (legacy && json.GetField("url") != null)
				{
					var manifestProxy = new ManifestCacheInfo();
					// Scenes use the "override.s." prefix, so a scene and a channel sharing an ID
					// get distinct manifest IDs.
					manifestProxy.ID = "override.s." + sceneInfo.ID;
					manifestProxy.IsOverride = true;
					manifestProxy.LastModifiedTime = sceneInfo.LastModifiedTime;
					var fileInfo = new ARPFileCacheInfo();
					fileInfo.ID = manifestProxy.ID;
					fileInfo.ItemType = ARPFileDBEntryType.Zip;
					fileInfo.Url = json.GetField("url").str;
					fileInfo.LastModifiedTime = sceneInfo.LastModifiedTime;
					manifestProxy.Files = new IARPFileCacheInfo[] { fileInfo };
					sceneInfo.Manifest = manifestProxy;
				}
			}
			if (string.IsNullOrEmpty(sceneInfo.ID))
				return null;
			return sceneInfo;
		}

		public static ManifestCacheInfo ManifestCacheInfoFromJSON(JSONObject json)
		{
			if (json == null || json.IsNull)
				return null;

			ManifestCacheInfo info = new ManifestCacheInfo();
			JSONObject data;

			if ((data = json.GetField("id")) != null)
			{
				if (data.IsString)
					info.ID = data.str;
			}
			if ((data = json.GetField("version")) != null)
			{
				MajMinBuildInfo version;
				if (data.IsString && MajMinBuildInfo.TryParse(data.str, out version))
					info.Version = version;
			}
			if ((data = json.GetField("last_modified")) != null)
			{
				DateTime lmTime;
				if (data.IsString && DateTime.TryParse(data.str, out lmTime))
					info.LastModifiedTime = lmTime.ToUniversalTime();
			}
			if ((data = json.GetField("is_override")) != null)
			{
				if (data.IsBool)
					info.IsOverride = data.b;
			}
			if ((data = json.GetField("files")) != null)
			{
				List<ARPFileCacheInfo> filesList = new List<ARPFileCacheInfo>();
				if (data.IsArray)
				{
					for (int i = 0; i < data.Count; i++)
					{
						var f = ARPFileCacheInfoFromJSON(data[i]);
						if (f != null)
							filesList.Add(f);
					}
				}
				if (filesList.Count > 0)
					info.Files = filesList.ToArray();
			}

			// A manifest without an ID returns null. The caller's Manifest then stays null, which
			// lets the legacy url fallback apply.
			if (string.IsNullOrEmpty(info.ID))
				return null;
			return info;
		}

		public static ARPFileCacheInfo ARPFileCacheInfoFromJSON(JSONObject json)
		{
			if (json == null || json.IsNull)
				return null;

			ARPFileCacheInfo info = new ARPFileCacheInfo();
			JSONObject data;

			if ((data = json.GetField("id")) != null)
			{
				if (data.IsString)
					info.ID = data.str;
			}
			if ((data = json.GetField("version")) != null)
			{
				MajMinBuildInfo version;
				if (data.IsString && MajMinBuildInfo.TryParse(data.str, out version))
					info.Version = version;
			}
			if ((data = json.GetField("url")) != null)
			{
				if (data.IsString)
					info.Url = data.str;
			}
			if ((data = json.GetField("file_type")) != null)
			{
				if (data.IsString)
				{
					// Matching is lower-case. Other strings map to Unknown, while a missing or
					// non-string field leaves the default.
					switch (data.str.ToLower())
					{
						case ("zip"):
							info.ItemType = ARPFileDBEntryType.Zip;
							break;
						case ("texture"):
							info.ItemType = ARPFileDBEntryType.Texture;
							break;
						default:
							info.ItemType = ARPFileDBEntryType.Unknown;
							break;
					}
				}
			}
			if ((data = json.GetField("last_modified")) != null)
			{
				DateTime lmTime;
				if (data.IsString && DateTime.TryParse(data.str, out lmTime))
					info.LastModifiedTime = lmTime.ToUniversalTime();
			}
			if ((data = json.GetField("size")) != null)
			{
				if (data.IsNumber)
					info.Size = (int)data.n;
			}
			if ((data = json.GetField("required")) != null)
			{
				if (data.IsBool)
					info.Required = data.b;
			}
			if ((data = json.GetField("min_required_version")) != null)
			{
				MajMinBuildInfo minRequiredVersion;
				if (data.IsString && MajMinBuildInfo.TryParse(data.str, out minRequiredVersion))
					info.MinRequiredVersion = minRequiredVersion;
			}
			if ((data = json.GetField("expires")) != null)
			{
				DateTime lmTime;
				if (data.IsString && DateTime.TryParse(data.str, out lmTime))
					info.ExpiryDate = lmTime.ToUniversalTime();
			}
			if (string.IsNullOrEmpty(info.ID))
				return null;
			return info;
		}


		public static UnlockCodeCacheInfo UnlockCodeCacheInfoFromJSON(JSONObject json)
		{
			if (json == null || json.IsNull)
				return null;

			UnlockCodeCacheInfo info = new UnlockCodeCacheInfo();
			JSONObject data;

			if ((data = json.GetField("id")) != null)
			{
				if (data.IsString)
					info.ID = data.str;
			}
			if ((data = json.GetField("name")) != null)
			{
				if (data.IsString)
					info.Name = data.str;
			}
			if ((data = json.GetField("channel_ids")) != null)
			{
				List<string> ids = null;
				// Non-string entries are skipped. ChannelIDs stays unset when no string is found,
				// even if the field is present.
				for (int i = 0; i < data.Count; i++)
				{
					var idJSON = data[i];
					if (idJSON.IsString)
					{
						if (ids == null)
							ids = new List<string>();
						ids.Add(idJSON.str);
					}
				}
				if (ids != null)
					info.ChannelIDs = ids.ToArray();
			}
			if ((data = json.GetField("last_modified")) != null)
			{
				DateTime lmTime;
				if (data.IsString && DateTime.TryParse(data.str, out lmTime))
					info.LastModifiedTime = lmTime.ToUniversalTime();
			}

			if (string.IsNullOrEmpty(info.ID))
				return null;
			return info;
		}
		#endregion
	}
}
