/*
 * Holds one gallery entry and turns it to and from a flat JSONObject whose string fields are id,
 * item_type, cache_time, path and collection. FromJSON and ToJSON are the two directions, and the
 * copy constructor lets any IGalleryItem be written through ToJSON.
 */
namespace belmevel.Internal
{
    using System;

    public class GalleryItem : IGalleryItem
    {
        public GalleryItem()
        {
            this.ID = null;
            this.ItemType = GalleryItemType.Unknown;
            this.CacheTime = default(DateTime);
            this.Path = null;
            this.Collection = null;
        }

        /// <summary>
        /// With a null source nothing is assigned, so the fields keep their type defaults; ItemType
        /// is then the enum's zero value, not necessarily the Unknown that the parameterless
        /// constructor sets.
        /// </summary>
        public GalleryItem(IGalleryItem other)
        {
            if (other != null)
            {
                this.ID = other.ID;
                this.ItemType = other.ItemType;
                this.CacheTime = other.CacheTime;
                this.Path = other.Path;
                this.Collection = other.Collection;
            }
        }

        public string ID { get; set; }
        public GalleryItemType ItemType { get; set; }
        public DateTime CacheTime { get; set; }
        public string Path { get; set; }
        public string Collection { get; set; }

        /// <summary>
        /// A field that is absent, not a string or unparsable leaves the default in place. An
        /// item_type name that Enum.Parse rejects leaves the item Unknown, because the exception is
        /// swallowed.
        /// </summary>
        public static GalleryItem FromJSON(JSONObject json)
        {
            GalleryItem item = new GalleryItem();
            JSONObject jsonField = json.GetField("id");

            if (jsonField != null && jsonField.IsString)
            {
                item.ID = jsonField.str;
            }

            jsonField = json.GetField("item_type");

            if (jsonField != null && jsonField.IsString)
            {
                try
                {
                    item.ItemType = (GalleryItemType)Enum.Parse(typeof(GalleryItemType), jsonField.str);
                }
                catch {}
            }

            jsonField = json.GetField("cache_time");

            // cache_time is a decimal tick count, read back as UTC to match what ToJSON writes.
            long ticks;
            if (jsonField != null && jsonField.IsString && Int64.TryParse(jsonField.str, out ticks))
            {
                item.CacheTime = new DateTime(ticks, DateTimeKind.Utc);
            }

            jsonField = json.GetField("path");

            if (jsonField != null && jsonField.IsString)
            {
                item.Path = jsonField.str;
            }

            jsonField = json.GetField("collection");

            if (jsonField != null && jsonField.IsString)
            {
                item.Collection = jsonField.str;
            }

            return item;
        }

        public static JSONObject ToJSON(GalleryItem item)
        {
            JSONObject jsonObj = new JSONObject();
            jsonObj.AddField("id", item.ID);
            jsonObj.AddField("item_type", item.ItemType.ToString());

            // Ticks are always written in UTC: a Local or Unspecified time is converted first
            // (ToUniversalTime treats Unspecified as local), so FromJSON's UTC reading gives the
            // same instant.
            DateTime dt = item.CacheTime;
            if (dt.Kind != DateTimeKind.Utc)
            {
                dt = dt.ToUniversalTime();
            }

            jsonObj.AddField("cache_time", dt.Ticks.ToString());

            // path and collection are left out when null, so FromJSON leaves them null on the way
            // back.
            if (item.Path != null)
            {
                jsonObj.AddField("path", item.Path);
            }

            if (item.Collection != null)
            {
                jsonObj.AddField("collection", item.Collection);
            }

            return jsonObj;
        }

        public JSONObject ToJSON()
        {
            return GalleryItem.ToJSON(this);
        }
    }
}
