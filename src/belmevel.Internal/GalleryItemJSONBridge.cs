namespace belmevel.Internal
{
	// The gallery items as the page reads them: JSON objects in GalleryItem's form.
	public class GalleryItemJSONBridge
	{
		public static string GalleryItemsToJSON(IGalleryItem[] items)
		{
			JSONObject jsonObj = new JSONObject(JSONObject.Type.ARRAY);

			for (int i = 0; i < items.Length; i++)
			{
				// Each entry is copied into a GalleryItem so every IGalleryItem serialises in one
				// form. A null entry yields an item with default fields.
				jsonObj.Add(GalleryItem.ToJSON(new GalleryItem(items[i])));
			}

			return jsonObj.ToString();
		}

		public static string GalleryItemToJSON(IGalleryItem item)
		{
			return GalleryItem.ToJSON(new GalleryItem(item)).ToString();
		}
	}
}
