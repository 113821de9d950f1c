/*
 * Reports the user agent string used by the platform web view.
 */
namespace Brilarex.Utils {
	public interface IWebViewHelper {
	  string GetUserAgentString();
	}
}
