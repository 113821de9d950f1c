/*
 * Serializable record of a stored scene, with a JSON reader and writer that SceneDB uses to
 * persist it. Reading is lenient: a field that is missing, not a string or unparsable leaves its
 * property null, and the modified time is written as UTC ticks so it reads back through the tick
 * branch.
 */
namespace belmevel.Internal
{
    using System;
    using Zenvoro.Content;

    public class SceneDBEntry : ISceneDBEntry
    {
        public SceneDBEntry()
        {
            this.ID = null;
            this.Name = null;
            this.Version = null;
            this.ManifestID = null;
            this.LastModified = null;
        }

        /// <summary>
        /// A null source leaves every property null; Version is copied as a reference, so both
        /// entries share one version object.
        /// </summary>
        public SceneDBEntry(ISceneDBEntry other)
        {
            if (other != null)
            {
                this.ID = other.ID;
                this.Name = other.Name;
                this.Version = other.Version;
                this.ManifestID = other.ManifestID;
                this.LastModified = other.LastModified;
            }
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public IMajMinBuildInfo Version { get; set; }
        public string ManifestID { get; set; }
        public DateTime? LastModified { get; set; }

        public static SceneDBEntry FromJSON(JSONObject json)
        {
            SceneDBEntry entry = new SceneDBEntry();
            JSONObject jsonField = json.GetField("id");

            if (jsonField != null && jsonField.IsString)
            {
                entry.ID = jsonField.str;
            }

            jsonField = json.GetField("version");

            MajMinBuildInfo tmpVersion;
            // Version is set only when the string parses, so an invalid version leaves it null
            // instead of failing the read.
            if (jsonField != null && jsonField.IsString && MajMinBuildInfo.TryParse(jsonField.str, out tmpVersion))
            {
                entry.Version = tmpVersion;
            }

            jsonField = json.GetField("manifest_id");

            if (jsonField != null && jsonField.IsString)
            {
                entry.ManifestID = jsonField.str;
            }

            jsonField = json.GetField("name");

            if (jsonField != null && jsonField.IsString)
            {
                entry.Name = jsonField.str;
            }

            jsonField = json.GetField("last_modified");

            if (jsonField != null)
            {
                long ticks;
                DateTime dt;

                // A digit string is read first as a UTC tick count, so 0 yields DateTime.MinValue;
                // any other string is tried as a date and converted to UTC, and anything else
                // leaves the time null.
                if (jsonField.IsString && Int64.TryParse(jsonField.str, out ticks))
                {
                    entry.LastModified = new DateTime(ticks, DateTimeKind.Utc);
                }
                else if (jsonField.IsString && DateTime.TryParse(jsonField.str, out dt))
                {
                    entry.LastModified = dt.ToUniversalTime();
                }
            }

            return entry;
        }

        /// <summary>
        /// The id field is always written and the others only when non-null; times are converted to
        /// UTC and stored as a tick-count string.
        /// </summary>
        public static JSONObject ToJSON(SceneDBEntry entry)
        {
            JSONObject jsonObj = new JSONObject();
            jsonObj.AddField("id", entry.ID);

            if (entry.Version != null)
            {
                jsonObj.AddField("version", entry.Version.ToString());
            }

            if (entry.ManifestID != null)
            {
                jsonObj.AddField("manifest_id", entry.ManifestID);
            }

            if (entry.Name != null)
            {
                jsonObj.AddField("name", entry.Name);
            }

            if (entry.LastModified != null)
            {
                DateTime dt = entry.LastModified.Value;
                if (dt.Kind != DateTimeKind.Utc)
                {
                    dt = dt.ToUniversalTime();
                }

                jsonObj.AddField("last_modified", dt.Ticks.ToString());
            }

            return jsonObj;
        }

        public JSONObject ToJSON()
        {
            return SceneDBEntry.ToJSON(this);
        }
    }
}
