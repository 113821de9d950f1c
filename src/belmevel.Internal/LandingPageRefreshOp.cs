/*
 * Holds two stepped operations for the server-hosted prelanding and landing pages. LandingPageDLOp
 * downloads the prelanding page and then the landing page in order, raising started, failed and
 * completed events for each, and stops at the first failure. LandingPageRefreshOp requests the
 * page-list JSON from the auth's PageListRequestURL. It then parses that JSON into analytics
 * configs, per-page cache infos with clear flags, and a license key, all of which its Response
 * exposes once the operation is done. Both constructors only build an iterator and store it in
 * curOp; no request is made until that iterator is stepped.
 */
using System;
using Zenvoro.Misc;
using Zenvoro.Content.ARP;

namespace belmevel.Internal
{
	/// <summary>
	/// The prelanding and landing pages each get their own cache info. Passing null for either one
	/// skips that page, and then none of its events fire.
	/// </summary>
	public class LandingPageDLOp : eldalio.Operations.SimpleOperation<ILandingPageDLOp>, ILandingPageDLOp
	{
		public event PageDownloadStartedDelegate PreLandingPageDownloadStartedEvent;
		public event PageDownloadFailedDelegate PreLandingPageDownloadFailedEvent;
		public event PageDownloadCompletedDelegate PreLandingPageDownloadCompletedEvent;
		public event PageDownloadStartedDelegate LandingPageDownloadStartedEvent;
		public event PageDownloadFailedDelegate LandingPageDownloadFailedEvent;
		public event PageDownloadCompletedDelegate LandingPageDownloadCompletedEvent;

		public BelmevelPageBridge PageBridge { get; private set; }

		public IBelmevelPageCacheInfo PreLandingCacheInfo { get; private set; }

		public IBelmevelPageCacheInfo LandingCacheInfo { get; private set; }

		public LandingPageDLOp(BelmevelPageBridge pageBridge, IBelmevelPageCacheInfo preLandingCacheInfo, IBelmevelPageCacheInfo landingCacheInfo)
		{
			PageBridge = pageBridge;
			PreLandingCacheInfo = preLandingCacheInfo;
			LandingCacheInfo = landingCacheInfo;

			// C# iterators are lazy, so none of the downloads or events start here; they begin on
			// the first MoveNext of curOp.
			curOp = PerformDownloads();
		}

		private System.Collections.IEnumerator PerformDownloads()
		{
			if (PreLandingCacheInfo != null)
			{
				BelmevelPageDLOp dlOp = new BelmevelPageDLOp(PageBridge.GetPreLandingPageID(), PageBridge, PreLandingCacheInfo);
				if (PreLandingPageDownloadStartedEvent != null)
				{
					PreLandingPageDownloadStartedEvent(PreLandingCacheInfo);
				}
				// The child download is stepped inline, and each of its steps yields false once,
				// so this operation advances in lockstep with it.
				while (dlOp.MoveNext())
				{
					yield return false;
				}
				// Failure is detected through a non-empty Error string rather than a thrown
				// exception. The failed event fires before the throw so listeners get the error
				// text. The throw also means the landing page is never attempted after a
				// prelanding failure.
				if (!string.IsNullOrEmpty(dlOp.Error))
				{
					if (PreLandingPageDownloadFailedEvent != null)
					{
						PreLandingPageDownloadFailedEvent(PreLandingCacheInfo, dlOp.Error);
					}
					throw new Exception("Failed to download PreLanding page", dlOp.Exception);
				}
				if (PreLandingPageDownloadCompletedEvent != null)
				{
					// Skipped is forwarded so listeners can tell a fresh download apart from one
					// the page op chose not to perform.
					PreLandingPageDownloadCompletedEvent(PreLandingCacheInfo, dlOp.Skipped);
				}
			}

			if (LandingCacheInfo != null)
			{
				BelmevelPageDLOp dlOp = new BelmevelPageDLOp(PageBridge.GetLandingPageID(), PageBridge, LandingCacheInfo);
				if (LandingPageDownloadStartedEvent != null)
				{
					LandingPageDownloadStartedEvent(LandingCacheInfo);
				}
				while (dlOp.MoveNext())
				{
					yield return false;
				}
				if (!string.IsNullOrEmpty(dlOp.Error))
				{
					if (LandingPageDownloadFailedEvent != null)
					{
						LandingPageDownloadFailedEvent(LandingCacheInfo, dlOp.Error);
					}
					throw new Exception("Failed to download Landing page", dlOp.Exception);
				}
				if (LandingPageDownloadCompletedEvent != null)
				{
					LandingPageDownloadCompletedEvent(LandingCacheInfo, dlOp.Skipped);
				}
			}

		}
	}

	/// <summary>
	/// Fetches and parses the page-list JSON. The parsed values go into the pageInfo and vuforiaCfg
	/// fields, which Response wraps once the operation is done.
	/// </summary>
	public class LandingPageRefreshOp : eldalio.Operations.SimpleOperation<ILandingPageRefreshOp>, ILandingPageRefreshOp
	{
		private IServerAuth authDetails = null;
		/// <summary>
		/// These defaults survive if parsing stops early. The instance is filled in place by
		/// reference, so every Response shares this one object.
		/// </summary>
		private LandingPageRefreshPageInfo pageInfo = new LandingPageRefreshPageInfo()
		{
			LandingPageCacheInfo = null,
			PrelandingPageCacheInfo = null,
			ShouldClearCustomLandingPage = false,
			ShouldClearCustomPrelandingPage = false,
			DownloadRequired = false
		};
		private LandingPageRefreshVuforiaCfg vuforiaCfg = null;

		/// <summary>
		/// This becomes true as soon as non-empty text arrives, even if parsing then fails.
		/// </summary>
		private bool PageJSONRequestSucceeded { get; set; }

		public ILandingPageRefreshResponse Response
		{
			get
			{
				// Returns null while the operation runs. Each read after that builds a new
				// response object, but it always wraps the same pageInfo and vuforiaCfg.
				if (!IsDone)
				{
					return null;
				}
				return new LandingPageRefreshResponse()
				{
					PageJSONRequestSucceeded = this.PageJSONRequestSucceeded,
					PageInfo = this.pageInfo,
					VuforiaCfg = this.vuforiaCfg
				};
			}
		}

		public LandingPageRefreshOp(IServerAuth authDetails)
		{
			PageJSONRequestSucceeded = false;
			this.authDetails = authDetails;

			curOp = RequestPageDataLogic();
		}

		#region LEGACY

		private System.Collections.IEnumerator RequestPageDataLogic()
		{
			// Because this is inside the iterator, a null auth surfaces on the first step, not in
			// the constructor.
			if (authDetails == null)
			{
				throw new Exception("Failed to request page data: no auth config provided.");
			}

			// first, download text
			TextRequestOp tOp = Zenvoro.Content.ARP.ARPDownloadHelper.CreateTextRequestOp(authDetails.PageListRequestURL, true);
			while (tOp.MoveNext())
			{
				// Progress mirrors the text request, since that is the only slow step here.
				curProgress = tOp.Progress;
				yield return false;
			}
			if (!string.IsNullOrEmpty(tOp.Error))
			{
				throw new Exception("Failed to request page data: " + tOp.Error);
			}

			// grab text
			string responseText = tOp.ResponseText;
			if (string.IsNullOrEmpty(responseText))
			{
				throw new Exception("Failed to request page data: no data appears to have been returned by the server.");
			}
			// This is set before parsing, so a response can report a successful request alongside
			// incomplete page info.
			PageJSONRequestSucceeded = true;

			if (!ParseInfosFromPageDataJson(responseText, ref pageInfo, ref vuforiaCfg))
			{
				throw new Exception("Failed to parse provided data: " + responseText);
			}

			// done
		}

		/// <summary>
		/// Returns false for empty text, for JSON that parses to the NULL type, or when the
		/// page-info step fails. Analytics and license data are optional. Analytics are written
		/// into pageInfo before the page step, so pageInfo can be partly filled even when false
		/// comes back.
		/// </summary>
		private static bool ParseInfosFromPageDataJson(string jsonStr, ref LandingPageRefreshPageInfo pageInfo, ref LandingPageRefreshVuforiaCfg vuforiaCfg)
		{
			if (string.IsNullOrEmpty(jsonStr))
			{
				return false;
			}

			// check json
			JSONObject jsonObj = new JSONObject(jsonStr);
			if (jsonObj.type == JSONObject.Type.NULL)
			{
				return false;
			}

			// try to parse analytics
			AnalyticsConfig[] belmevelCfgs;
			AnalyticsConfig[] clientCfgs;
			// When no analytics list is found, both config arrays keep their earlier values.
			if (ParseOutAnalyticsInfosFromJson(jsonObj, out belmevelCfgs, out clientCfgs))
			{
				pageInfo.BelmevelAnalyticConfigs = belmevelCfgs;
				pageInfo.ClientAnalyticConfigs = clientCfgs;
			}

			// try to parse page info
			BelmevelPageCacheInfo prelandingInfo = null;
			BelmevelPageCacheInfo landingInfo = null;
			bool deleteCachedPrelanding = false;
			bool deleteCachedLanding = false;
			if (ParseOutInfosFromPageDataJson(jsonObj, out prelandingInfo, out landingInfo, out deleteCachedPrelanding, out deleteCachedLanding))
			{
				if (prelandingInfo != null)
				{
					// The IDs are fixed names, whatever the JSON holds, so the cache entries stay
					// stable between refreshes.
					prelandingInfo.ID = "prelanding";
					pageInfo.PrelandingPageCacheInfo = prelandingInfo;
				}
				if (landingInfo != null)
				{
					landingInfo.ID = "landing";
					pageInfo.LandingPageCacheInfo = landingInfo;
				}
				pageInfo.ShouldClearCustomPrelandingPage = deleteCachedPrelanding;
				pageInfo.ShouldClearCustomLandingPage = deleteCachedLanding;
			}
			else
			{
				// malformed data
				return false;
			}

			// parse out vuforia server-info, but it is not critical
			LandingPageRefreshVuforiaCfg tempVuforiaCfg = new LandingPageRefreshVuforiaCfg() { APIKey = null };
			if (PopulateVuforiaInfoFromJson(jsonObj, ref tempVuforiaCfg))
			{
				vuforiaCfg = tempVuforiaCfg;
			}

			// done
			return true;
		}
		/// <summary>
		/// Parses both page blocks from their own sets of prefixed field names. A page counts as
		/// present only when it has a non-empty zip URL; otherwise its info is dropped and its
		/// delete flag is set. Example: landing_page_version "3" with no landing_page_zip_url
		/// builds an info with Version "3" and no ZipUrl. That info is then set to null, and
		/// deleteCachedLanding becomes true.
		/// </summary>
		private static bool ParseOutInfosFromPageDataJson(JSONObject jsonObj, out BelmevelPageCacheInfo prelandingInfo, out BelmevelPageCacheInfo landingInfo, out bool deleteCachedPrelanding, out bool deleteCachedLanding)
		{
			prelandingInfo = null;
			landingInfo = null;
			deleteCachedPrelanding = false;
			deleteCachedLanding = false;

			bool didParsePLInfo = ParseCacheInfoFromJson(jsonObj, out prelandingInfo,
								"loading_page_version",
								"loading_page_zip_url",
								"loading_page_zip_updated_at",
								"loading_page_zip_file_size");
			bool didParseLInfo = ParseCacheInfoFromJson(jsonObj, out landingInfo,
								"landing_page_version",
								"landing_page_zip_url",
								"landing_page_zip_updated_at",
								"landing_page_zip_file_size");

			// if a page info exists, but does not specify a URL, we are told it is to remove cached version
			bool shouldRemoveCachedPLInfo = (prelandingInfo == null || string.IsNullOrEmpty(prelandingInfo.ZipUrl));
			bool shouldRemoveCachedLInfo = (landingInfo == null || string.IsNullOrEmpty(landingInfo.ZipUrl));

			if (shouldRemoveCachedPLInfo)
			{
				deleteCachedPrelanding = true;
				prelandingInfo = null;
			}
			if (shouldRemoveCachedLInfo)
			{
				deleteCachedLanding = true;
				landingInfo = null;
			}

			return didParsePLInfo || didParseLInfo || shouldRemoveCachedPLInfo || shouldRemoveCachedLInfo;
		}
		/// <summary>
		/// Reads four optional fields and creates the info object only when at least one of them
		/// yields a value. It returns whether an info was created. Fields that are missing or of
		/// the wrong type are ignored and do not cause a failure.
		/// </summary>
		private static bool ParseCacheInfoFromJson(JSONObject jsonObj, out BelmevelPageCacheInfo info, string versionFieldName, string zipUrlFieldName, string lastModifiedFieldName, string sizeFieldName)
		{
			info = null;

			if (jsonObj == null)
			{
				// no data
			}
			else
			{
				JSONObject infoField = null;
				string pageVersion = null;
				string pageZipURL = null;
				DateTime? pageLastModified = null;
				int? pageSize = null;

				// Version
				if ((infoField = jsonObj.GetField(versionFieldName)) != null)
				{
					if (infoField.IsString)
					{
						pageVersion = infoField.str;
					}
					else if (infoField.IsNumber)
					{
						// A numeric version is turned into text, so a JSON number 3 becomes the
						// version "3".
						pageVersion = infoField.n.ToString();
					}
				}

				// ZipURL
				infoField = jsonObj.GetField(zipUrlFieldName);
				// The zip URL is accepted only as a JSON string. Any other type leaves it null,
				// which later marks the page for removal.
				if (infoField != null && infoField.IsString)
				{
					pageZipURL = infoField.str;
				}

				// ZipFileSize
				if ((infoField = jsonObj.GetField(sizeFieldName)) != null)
				{
					if (infoField.IsString)
					{
						int size;
						// The size is accepted as a numeric string or as a number. A fractional
						// number is truncated by the int cast, so 1024.9 becomes 1024.
						if (StringConverter.TryImportInt(infoField.str, out size))
						{
							pageSize = size;
						}
					}
					else if (infoField.IsNumber)
					{
						pageSize = (int)infoField.n;
					}
				}

				// ZipLastModified
				infoField = jsonObj.GetField(lastModifiedFieldName);
				DateTime pageModTemp;
				// The last-modified value must be a string that DateTime.TryParse accepts under
				// the current culture; numeric timestamps are ignored.
				if (infoField != null && infoField.IsString && DateTime.TryParse(infoField.str, out pageModTemp))
				{
					pageLastModified = pageModTemp;
				}

				// These four blocks create the info lazily, so a page block with no usable fields
				// yields null rather than an empty object.
				if (pageVersion != null)
				{
					if (info == null)
					{
						info = new BelmevelPageCacheInfo();
					}
					info.Version = pageVersion;
				}
				if (pageZipURL != null)
				{
					if (info == null)
					{
						info = new BelmevelPageCacheInfo();
					}
					info.ZipUrl = pageZipURL;
				}
				if (pageLastModified != null)
				{
					if (info == null)
					{
						info = new BelmevelPageCacheInfo();
					}
					info.LastModifiedTime = pageLastModified.Value;
				}
				if (pageSize != null)
				{
					if (info == null)
					{
						info = new BelmevelPageCacheInfo();
					}
					info.Size = pageSize.Value;
				}
			}

			return info != null;
		}

		/// <summary>
		/// Returns true whenever vuforia_config exists, even when license is missing or is not a
		/// string. Only a string license changes APIKey.
		/// </summary>
		private static bool PopulateVuforiaInfoFromJson(JSONObject jsonObj, ref LandingPageRefreshVuforiaCfg vuforiaCfg)
		{
			// second, check vuforia info
			JSONObject vufInfoField = jsonObj.GetField("vuforia_config");
			if (vufInfoField != null)
			{
				// VufAPIKey
				JSONObject vufInfoField2 = vufInfoField.GetField("license");
				if (vufInfoField2 != null && vufInfoField2.IsString)
				{
					vuforiaCfg.APIKey = vufInfoField2.str;
				}

				return true;
			}
			return false;
		}

		/// <summary>
		/// The _list field names are tried first. The shorter names are consulted only when neither
		/// _list field yields a config. Example: if belmevel_analytics_list gives one config and
		/// client_analytics_list gives none, client_analytics is not read, and client configs stay
		/// null.
		/// </summary>
		private static bool ParseOutAnalyticsInfosFromJson(JSONObject jsonObj, out AnalyticsConfig[] belmevelCfgs, out AnalyticsConfig[] clientCfgs)
		{
			belmevelCfgs = null;
			clientCfgs = null;

			bool didParseBELMEVEL = ParseAnalyticsInfoArrayFromJson(jsonObj, out belmevelCfgs, "belmevel_analytics_list");
			bool didParseClient = ParseAnalyticsInfoArrayFromJson(jsonObj, out clientCfgs, "client_analytics_list");
			if (!didParseBELMEVEL && !didParseClient)
			{
				didParseBELMEVEL = ParseAnalyticsInfoArrayFromJson(jsonObj, out belmevelCfgs, "belmevel_analytics");
				didParseClient = ParseAnalyticsInfoArrayFromJson(jsonObj, out clientCfgs, "client_analytics");
			}

			return didParseBELMEVEL || didParseClient;
		}
		/// <summary>
		/// A field may hold an array or a single object, and entries that fail to parse are
		/// skipped. If nothing survives, the result is null and the method returns false, instead
		/// of returning an empty array.
		/// </summary>
		private static bool ParseAnalyticsInfoArrayFromJson(JSONObject jsonObj, out AnalyticsConfig[] infos, string configFieldName)
		{
			infos = null;

			if (jsonObj == null)
			{
				// nothing to parse
			}
			else
			{
				System.Collections.Generic.List<AnalyticsConfig> foundInfos = new System.Collections.Generic.List<AnalyticsConfig>();

				JSONObject configsField = jsonObj.GetField(configFieldName);
				if (configsField != null)
				{
					if (configsField.IsArray)
					{
						for (int i = 0; i < configsField.Count; i++)
						{
							// each of these is a config
							AnalyticsConfig analyticsConfig;
							if (ParseAnalyticsInfoFromJson(configsField[i], out analyticsConfig))
							{
								foundInfos.Add(analyticsConfig);
							}
						}
					}
					else
					{
						// only a single object
						AnalyticsConfig analyticsConfig;
						if (ParseAnalyticsInfoFromJson(configsField, out analyticsConfig))
						{
							foundInfos.Add(analyticsConfig);
						}
					}
				}

				if (foundInfos.Count > 0)
				{
					infos = foundInfos.ToArray();
				}
			}

			return infos != null;
		}
		private static bool ParseAnalyticsInfoFromJson(JSONObject jsonObj, out AnalyticsConfig info, string configFieldName = null)
		{
			if (jsonObj == null)
			{
				info = null;
			}
			else
			{
				// With no field name, the object itself is treated as the config.
				info = AnalyticsConfig.FromJson(string.IsNullOrEmpty(configFieldName) ? jsonObj : jsonObj.GetField(configFieldName));
			}

			if (info != null)
			{
				// If we're using Google Analytics, defaulting to not sending the user id is a good idea
				// If we're using Mixpanel, defaulting to sending the user id is best
				if (info.CanUseUserID == null)
				{
					// The provider is matched case-insensitively through ToLower. Any other
					// provider leaves CanUseUserID null, and a value already present in the JSON
					// is never overridden.
					string p = info.Provider != null ? info.Provider.ToLower() : string.Empty;
					if (p == "google")
					{
						info.CanUseUserID = false;
					}
					else if (p == "mixpanel")
					{
						info.CanUseUserID = true;
					}
				}
				// if this could not be parsed, just drop it
				if (string.IsNullOrEmpty(info.APIKey) && string.IsNullOrEmpty(info.ServerURL) && string.IsNullOrEmpty(info.Token))
				{
					info = null;
				}
			}

			return info != null;
		}

		private static bool ParseBoolFromJson(JSONObject jsonObj, out bool b, string fieldName)
		{
			b = false;

			JSONObject field;
			bool? outB = null;
			if ((field = jsonObj.GetField(fieldName)) != null)
			{
				if (field.IsBool)
				{
					outB = field.b;
				}
				else if (field.IsString)
				{
					bool imported;
					if (StringConverter.TryImportBool(field.str, out imported))
					{
						outB = imported;
					}
				}
				else if (field.IsNumber)
				{
					outB = (int)field.n != 0;
				}
			}

			if (outB != null)
			{
				b = outB.Value;
				return true;
			}
			return false;
		}

		#endregion // LEGACY
	}
	/// <summary>
	/// Snapshot handed out by Response once the refresh is done. It references the operation's own
	/// pageInfo and vuforiaCfg rather than copies.
	/// </summary>
	public class LandingPageRefreshResponse : ILandingPageRefreshResponse
	{
		/// <summary>
		/// Whether or not the page JSON was retrieved correctly.
		/// </summary>
		public bool PageJSONRequestSucceeded { get; set; }
		/// <summary>
		/// Page cache info
		/// </summary>
		public ILandingPageRefreshPageInfo PageInfo { get; set; }
		/// <summary>
		/// Vuforia cfg
		/// </summary>
		public ILandingPageRefreshVuforiaCfg VuforiaCfg { get; set; }
	}
	/// <summary>
	/// Result of a page refresh. After parsing, each Should-clear flag is true exactly when the
	/// matching cache info is null.
	/// </summary>
	public class LandingPageRefreshPageInfo : ILandingPageRefreshPageInfo
	{
		public AnalyticsConfig[] BelmevelAnalyticConfigs { get; set; }

		public AnalyticsConfig[] ClientAnalyticConfigs { get; set; }

		public BelmevelPageCacheInfo LandingPageCacheInfo { get; set; }

		public BelmevelPageCacheInfo PrelandingPageCacheInfo { get; set; }

		public bool ShouldClearCustomLandingPage { get; set; }
		public bool ShouldClearCustomPrelandingPage { get; set; }
		public bool DownloadRequired { get; set; }
	}
	public class LandingPageRefreshVuforiaCfg : ILandingPageRefreshVuforiaCfg
	{
		/// <summary>
		/// API Key for client
		/// </summary>
		public string APIKey { get; set; }
	}

}
