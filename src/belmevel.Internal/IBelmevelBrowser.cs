/*
 * Opens URLs in app or externally. It raises an event before each launch and consults a settable
 * check that gets the URL by ref and may rewrite it.
 */
using UnityEngine;
using Zenvoro.Content;

namespace belmevel.Internal
{
  public delegate void BrowserWillLaunchUrlDelegate(IBelmevelBrowser browser, string url, bool external);

  public delegate bool BrowserCanOpenUrlRequestDelegate(IBelmevelBrowser browser, ref string url);

  public interface IBelmevelBrowser {
    event BrowserWillLaunchUrlDelegate BrowserWillLaunchUrlEvent;

    bool BrowsingSupported { get; }
    
    BrowserCanOpenUrlRequestDelegate ValidateLaunchURLExternallyRequestCB { set; }

    void LaunchURLExternally(string url);

    void Navigate(string url);

    void Navigate(string url, bool external, bool fallbackToExternal = true);
  }
}
