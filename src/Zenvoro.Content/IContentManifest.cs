/*
 * Describes named content that lists its content configs, with an optional filter by type, and its
 * view configs.
 */
namespace Zenvoro.Content
{
	public interface IContentManifest
	{
		string ContentName {get;}
		
		IContentConfig[] GetAllContentConfigs();
		IContentConfig[] GetAllContentConfigs(ContentType ofType);
		
		IViewConfig[] GetAllViewConfigs();
		
	}
}
