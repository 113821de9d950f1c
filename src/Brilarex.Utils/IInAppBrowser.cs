/*
 * Controls an in-app web browser that can be created, navigated, shown, hidden and closed.
 */
namespace Brilarex.Utils {
	public interface IInAppBrowser {
	  bool BrowsingSupported { get; }
	
	  bool IsActive { get; }
	
	  bool IsVisible { get; }
	
	  void Create(string url, bool show, bool oneShot);
	
	  void Close();
	
	  void Navigate(string url);
	
	  void Show();
	
	  void Hide();
	}
}
