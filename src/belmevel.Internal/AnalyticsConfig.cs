/*
 * Holds one analytics service's settings parsed from JSON. ToJson writes the same keys back, so a
 * config survives the PlayerPrefs round trip in ARPlatformAnalytics. A field that is missing or
 * has the wrong type reads as null.
 */
using System.Collections.Generic;
using Zenvoro.Content.ARP;

namespace belmevel.Internal {
    //an analytics service from the landing-page answer: { "provider", "name", "api_key", "server_url", "token", "can_use_user_id", "checklist": [event names] }
    public class AnalyticsConfig : IAnalyticsConfig
    {
        public string Provider { get; private set; }
        public string Name { get; private set; }
        public string APIKey { get; private set; }
        public string ServerURL { get; private set; }
        public string Token { get; private set; }
        /// <summary>
        /// Null when the key is absent or not a bool, and DistinctIDFor treats null as false.
        /// </summary>
        public bool? CanUseUserID { get; set; }
        /// <summary>
        /// Null when there is no checklist array, and SendLog then lets every event through.
        /// </summary>
        public IAnalyticsTrackChecklist Checklist { get; set; }

        public static AnalyticsConfig FromJson(JSONObject jsonObj)
        {
            // Anything other than a JSON object gives null.
            if (jsonObj == null || !jsonObj.IsObject)
            {
                return null;
            }

            AnalyticsConfig config = new AnalyticsConfig();
            config.Provider = StringField(jsonObj, "provider");
            config.Name = StringField(jsonObj, "name");
            config.APIKey = StringField(jsonObj, "api_key");
            config.ServerURL = StringField(jsonObj, "server_url");
            config.Token = StringField(jsonObj, "token");

            JSONObject canUseUserIDField = jsonObj.GetField("can_use_user_id");
            if (canUseUserIDField != null && canUseUserIDField.IsBool)
            {
                config.CanUseUserID = canUseUserIDField.b;
            }

            JSONObject checklistField = jsonObj.GetField("checklist");
            if (checklistField != null && checklistField.IsArray)
            {
                List<string> ids = new List<string>();
                for (int i = 0; i < checklistField.Count; i++)
                {
                    // Non-string entries are skipped, so ["open", 3, "close"] keeps "open" and
                    // "close". An empty array gives a checklist that tracks nothing.
                    if (checklistField[i].IsString)
                    {
                        ids.Add(checklistField[i].str);
                    }
                }
                config.Checklist = new AnalyticsTrackChecklist(ids.ToArray(), false);
            }
            return config;
        }

        //the form FromJson reads
        public JSONObject ToJson()
        {
            JSONObject jsonObj = new JSONObject(JSONObject.Type.OBJECT);
            jsonObj.AddField("provider", Provider);
            jsonObj.AddField("name", Name);
            jsonObj.AddField("api_key", APIKey);
            jsonObj.AddField("server_url", ServerURL);
            jsonObj.AddField("token", Token);
            // Omits can_use_user_id when it is null, so reading the JSON back gives null again.
            if (CanUseUserID != null)
            {
                jsonObj.AddField("can_use_user_id", CanUseUserID.Value);
            }
            // A track-all checklist is not written, so it reads back as a null Checklist, which
            // SendLog treats the same way.
            if (Checklist != null && !Checklist.CanTrackAll)
            {
                JSONObject checklistField = new JSONObject(JSONObject.Type.ARRAY);
                foreach (string id in Checklist.KnownIncludedIDs)
                {
                    checklistField.Add(id);
                }
                jsonObj.AddField("checklist", checklistField);
            }
            return jsonObj;
        }

        private static string StringField(JSONObject jsonObj, string name)
        {
            JSONObject field = jsonObj.GetField(name);
            // Returns null for a missing or non-string field.
            return field != null && field.IsString ? field.str : null;
        }
    }
}
