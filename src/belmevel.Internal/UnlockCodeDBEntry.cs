/*
 * Serializable record of a stored unlock code, with a JSON reader and writer used by UnlockCodeDB.
 * Reading leaves a property null when its field is missing or not a string, and writing stores the
 * modified time as UTC ticks so it reads back through the tick branch.
 */
namespace belmevel.Internal
{
    using System;
    using System.Collections.Generic;

    public class UnlockCodeDBEntry : IUnlockCodeDBEntry
    {
        public UnlockCodeDBEntry()
        {
            this.ID = null;
            this.Name = null;
            this.ChannelIDs = null;
            this.LastModified = null;
        }

        /// <summary>
        /// The ChannelIDs array is shared with the source rather than duplicated, so changing an
        /// element in one shows in the other; a null source leaves all properties null.
        /// </summary>
        public UnlockCodeDBEntry(IUnlockCodeDBEntry other)
        {
            if (other != null)
            {
                this.ID = other.ID;
                this.Name = other.Name;
                this.ChannelIDs = other.ChannelIDs;
                this.LastModified = other.LastModified;
            }
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public string[] ChannelIDs { get; set; }
        public DateTime? LastModified { get; set; }

        public static UnlockCodeDBEntry FromJSON(JSONObject json)
        {
            UnlockCodeDBEntry entry = new UnlockCodeDBEntry();
            JSONObject jsonField = json.GetField("id");

            if (jsonField != null && jsonField.IsString)
            {
                entry.ID = jsonField.str;
            }

            jsonField = json.GetField("name");

            if (jsonField != null && jsonField.IsString)
            {
                entry.Name = jsonField.str;
            }

            jsonField = json.GetField("channel_ids");

            if (jsonField != null)
            {
                // The list is created only on the first string element, so an array holding no
                // strings leaves ChannelIDs null rather than empty; non-string elements are
                // dropped.
                List<string> chanLst = null;
                
                for(int i = 0; i < jsonField.Count; i++)
                {
                    JSONObject arrObj = jsonField[i];

                    if (arrObj.IsString)
                    {
                        if (chanLst == null)
                        {
                            chanLst = new List<string>();
                        }

                        chanLst.Add(arrObj.str);
                    }
                }

                if (chanLst != null)
                {
                    entry.ChannelIDs = chanLst.ToArray();
                }
            }

            jsonField = json.GetField("last_modified");

            if (jsonField != null)
            {
                long ticks;
                DateTime dt;

                // A digit string is taken as UTC ticks first; any other string is tried as a date
                // and converted to UTC, and anything else leaves the time null.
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
        /// The id field is always written, the other fields only when non-null.
        /// </summary>
        public static JSONObject ToJSON(UnlockCodeDBEntry entry)
        {
            JSONObject jsonObj = new JSONObject();
            jsonObj.AddField("id", entry.ID);

            if (entry.Name != null)
            {
                jsonObj.AddField("name", entry.Name);
            }

            if (entry.ChannelIDs != null)
            {
                JSONObject jsonArr = new JSONObject();

                // Null channel IDs are left out of the written array.
                foreach(string str in entry.ChannelIDs)
                {
                    if (str != null)
                    {
                        jsonArr.Add(str);
                    }
                }

                jsonObj.AddField("channel_ids", jsonArr);
            }

            // Non-UTC times are converted before reading Ticks so all stored values share one time
            // base.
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
            return UnlockCodeDBEntry.ToJSON(this);
        }
    }
}
