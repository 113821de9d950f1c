/*
 * Holds the content server settings and the unlock code, and builds the page-list and channel-list
 * request URLs from them. Each URL joins ServerURL with its own path segment and adds query
 * parameters, leaving out any whose value is empty. A change to the unlock code raises
 * UnlockCodeChangedEvent. The read-only IServerAuth view recomputes each URL on every read, so
 * later setting changes show up at once.
 */
using System;
namespace belmevel.Internal
{
	public class ServerAuth : IServerAuth, IServerAuthController
	{
		/// <summary>
		/// Setting this to empty drops the data_format parameter from both URLs.
		/// </summary>
		public string FormatParam = "json";

		/// <summary>
		/// Null is kept internally, but the property always returns empty in its place.
		/// </summary>
		private string unlockCode = null;

		// Hidden interfaces
#region "IServerAuth"
		string IServerAuth.PageListRequestURL { get { return GeneratePageListRequestURL(); } }
		string IServerAuth.ChannelListURL { get { return GenerateChannelListRequestURL(); } }
		string IServerAuth.ChannelListRequestType { get { return "POST"; } }
		string IServerAuth.UnlockCode { get { return UnlockCode; } }
#endregion // IServerAuth
#region "IServerAuthController"
		public event IServerAuthDelegate UnlockCodeChangedEvent;
		public string ServerURL { get; set; }
		public string PageListURLSegment { get; set; }
		public string ChannelListURLSegment { get; set; }
		public string ApiToken { get; set; }
		public string Platform { get; set; }
		public string UnlockCode
		{
			get
			{
				if (unlockCode == null)
				{
					return string.Empty;
				}
				return unlockCode;
			}
			set
			{
				// Null and empty count as the same value, so a move between them raises no event.
				// Example: null to "" does nothing, while "" to "ABC" stores the code and raises
				// the event.
				if (unlockCode == value)
				{
					return;
				}
				else if(string.IsNullOrEmpty(unlockCode) && string.IsNullOrEmpty(value))
				{
					return;
				}
				else
				{
					unlockCode = value;
					RaiseUnlockCodeChangedEvent(this);
				}
			}
		}
#endregion // IServerAuthController
		
		public ServerAuth()
		{
			ServerURL = "http://content.example";
			ApiToken = "YOUR_API_TOKEN";
			PageListURLSegment = "app/loading_landing_pages.json";
			ChannelListURLSegment = "app/channel_list.json";
			Platform = string.Empty;
			// unlockCode is still null here, so this assignment returns early and raises no event.
			UnlockCode = string.Empty;
		}

		private void RaiseUnlockCodeChangedEvent(IServerAuth auth)
		{
			if (UnlockCodeChangedEvent != null)
			{
				UnlockCodeChangedEvent(auth);
			}
		}

		private string GeneratePageListRequestURL()
		{
			// generate the url
			string toLoadUrl = CombineUrl(ServerURL, PageListURLSegment);
			IServerAuth thisAsIServerAuth = this;
			string apiKey = thisAsIServerAuth.ApiToken;
			string dataFormat = FormatParam;
			string genericParamFormat = "{0}={1}";
			// Each included parameter carries a trailing "&". A token T with format json gives
			// "api_token=T&data_format=json&", which is passed on to AppendParams.
			string paramsStr = (string.IsNullOrEmpty(apiKey) ? string.Empty : string.Format(genericParamFormat, "api_token", apiKey) + "&")
										+ (string.IsNullOrEmpty(dataFormat) ? string.Empty : string.Format(genericParamFormat, "data_format", dataFormat) + "&")
										+ string.Empty;
			string appendedUrl = Zenvoro.Content.ARP.ARPDownloadHelper.AppendParams(toLoadUrl, paramsStr);
			appendedUrl = Zenvoro.Content.ARP.ARPDownloadHelper.MergeStandardParams(appendedUrl);
			return appendedUrl;
		}
		private string GenerateChannelListRequestURL()
		{
			// generate the url
			string toLoadUrl = CombineUrl(ServerURL, ChannelListURLSegment);
			IServerAuth thisAsIServerAuth = this;
			string apiKey = thisAsIServerAuth.ApiToken;
			// The unlock code is escaped because it is user-entered; "a b" becomes "a%20b". An
			// empty code leaves the parameter out. Only the channel list carries the unlock code.
			string unlockCode = Uri.EscapeDataString(thisAsIServerAuth.UnlockCode);
			string dataFormat = FormatParam;
			string genericParamFormat = "{0}={1}";
			string paramsStr = (string.IsNullOrEmpty(apiKey) ? string.Empty : string.Format(genericParamFormat, "api_token", apiKey) + "&")
										+ (string.IsNullOrEmpty(unlockCode) ? string.Empty : string.Format(genericParamFormat, "unlock_code", unlockCode) + "&")
										+ (string.IsNullOrEmpty(dataFormat) ? string.Empty : string.Format(genericParamFormat, "data_format", dataFormat) + "&")
										+ string.Empty;
			string appendedUrl = Zenvoro.Content.ARP.ARPDownloadHelper.AppendParams(toLoadUrl, paramsStr);
			appendedUrl = Zenvoro.Content.ARP.ARPDownloadHelper.MergeStandardParams(appendedUrl);
			return appendedUrl;
		}

		/// <summary>
		/// Joins two parts with exactly one slash between them: "host/" and "/app/x.json" give
		/// "host/app/x.json". If either part is empty, the other is returned unchanged.
		/// </summary>
		private static string CombineUrl(string url1, string url2)
		{
			if (string.IsNullOrEmpty(url1))
			{
				return url2;
			}
			else if (string.IsNullOrEmpty(url2))
			{
				return url1;
			}

			// assumes now that both strings are not empty.
			return string.Format("{0}/{1}", url1.TrimEnd(new char[] { '/' }), url2.TrimStart(new char[] { '/' }));
		}
	}
}
