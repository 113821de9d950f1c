/*
 * Shares a message, optionally with a URL, an image path or both.
 */
namespace Brilarex.Utils {

	public interface ISharer {
	  void Share(string msg);

	  void Share(string msg, string url, string photoPath);

	  void ShareUrl(string msg, string url);

	  void ShareImage(string msg, string photoPath);
	}
}
