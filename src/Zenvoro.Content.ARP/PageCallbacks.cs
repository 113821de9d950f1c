/*
 * Declares the callback signatures a page layer uses to ask its host to open URLs in app or
 * externally, show alerts or choice dialogs, lock or unlock the preload page, and cancel data
 * downloads. Further callbacks report page loads and forward content calls and touch input.
 */
namespace Zenvoro.Content.ARP {
	public delegate void OpenUrlRequestDelegate(string url, bool external);
	
	public delegate void PreloadPageLoadedDelegate();
	public delegate void PreloadPageLockRequestDelegate();
	public delegate void PreloadPageUnlockRequestDelegate();
	public delegate void PageDataDownloadCancelRequestDelegate();
	
	public delegate void LandingPageLoadedDelegate();

	public delegate void SystemAlertRequestDelegate(string title, string msg, string cancelButtonTitle, int tag);
	
	public delegate void SystemChoiceDialogRequestDelegate(string title, string msg, string yesButtonTitle, string noButtonTitle, int tag);
	
	public delegate void WebDelegate_ContentInstructionRequest(string contentName, string category, string methodName, params object[] parameters);
	public delegate void WebDelegate_JSInputStatusUpdated(JSTouch[] touches);
}
