using Zenvoro.Content.ARP;

namespace belmevel.Internal
{
	/// <summary>
	/// One analytics logger's settings, as the landing-page answer names them.
	/// </summary>
	public class AnalyticsConfig : IAnalyticsConfig
	{
		public string Provider { get; private set; }

		public string Name { get; private set; }

		public string APIKey { get; private set; }

		public string ServerURL { get; private set; }

		public string Token { get; private set; }

		public bool? CanUseUserID { get; set; }

		public IAnalyticsTrackChecklist Checklist { get; set; }

		// From {"provider", "name", "api_key", "server_url", "token", "can_use_user_id"}; null for anything but an object.
		public static AnalyticsConfig FromJson(JSONObject json)
		{
			if (json == null || !json.IsObject)
			{
				return null;
			}
			AnalyticsConfig config = new AnalyticsConfig();
			config.Provider = StringField(json, "provider");
			config.Name = StringField(json, "name");
			config.APIKey = StringField(json, "api_key");
			config.ServerURL = StringField(json, "server_url");
			config.Token = StringField(json, "token");
			JSONObject canUseUserID = json.GetField("can_use_user_id");
			if (canUseUserID != null && canUseUserID.IsBool)
			{
				config.CanUseUserID = canUseUserID.b;
			}
			return config;
		}

		private static string StringField(JSONObject json, string name)
		{
			JSONObject field = json.GetField(name);
			return field != null && field.IsString ? field.str : null;
		}
	}
}
