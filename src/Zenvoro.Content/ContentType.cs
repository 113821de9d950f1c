/*
 * Enumerates the kinds of content the content system tells apart, with Unknown as the zero
 * default.
 */
namespace Zenvoro.Content
{
	public enum ContentType
	{
		Unknown,
		Obj,
		Collada,
		AssetBundle,
		Texture,
		Video,
		Audio,
		QCARDataset,
		WebPage,
		ChannelUI,
		SceneUI,
		Analytics,
		Panorama,
		PanoramaHotspot
	}
}
