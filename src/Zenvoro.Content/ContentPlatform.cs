/*
 * Enumerates the platforms that content can target, with Unknown as the zero default.
 */
namespace Zenvoro.Content
{
	public enum ContentPlatform
	{
		Unknown,
		iOS,
		Android,
		OSX,
		Windows,
		WindowsPhone
	}
}
