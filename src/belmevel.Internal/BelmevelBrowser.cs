/*
 * Opens URLs either in an in-app browser or through the platform's external handler, falling back
 * to external when no in-app browser exists. LaunchURLExternally lets a callback veto or rewrite
 * the URL, and both paths raise BrowserWillLaunchUrlEvent before opening.
 */
namespace belmevel.Internal
{
    using System;
    using Brilarex.Utils;

    public class BelmevelBrowser : IBelmevelBrowser
    {
        public BelmevelBrowser()
        {
            // The factory result may be null, which makes BrowsingSupported false and routes
            // navigation outside the app.
            this.browser = InAppBrowserFactory.CreateBrowser();
        }

        public event BrowserWillLaunchUrlDelegate BrowserWillLaunchUrlEvent;
        public BrowserCanOpenUrlRequestDelegate ValidateLaunchURLExternallyRequestCB { get; set; }

        public bool BrowsingSupported
        {
            get { return this.browser != null; }
        }

        private IInAppBrowser browser { get; set; }

        public void Navigate(string url)
        {
            this.Navigate(url, false, true);
        }

        /// <summary>
        /// Without in-app support, a non-external request switches to external when
        /// fallbackToExternal is true and throws NotSupportedException when it is false.
        /// </summary>
        public void Navigate(string url, bool external, bool fallbackToExternal = true)
        {
            if (!external && !this.BrowsingSupported)
            {
                if (!fallbackToExternal)
                    throw new NotSupportedException("Unable to navigate browser in current build");
                else
                    external = true;
            }

            if (external)
            {
                this.LaunchURLExternally(url);
                return;
            }
            else
            {
                this.RaiseBrowserWillLaunchUrlEvent(url, false);
                IInAppBrowser browserInst = this.browser;
                // An already open browser is reused; otherwise a new one is created at the URL.
                if (browserInst.IsActive)
                {
                    browserInst.Navigate(url);
                }
                else
                {
                    browserInst.Create(url, true, true);
                }
            }
        }

        public void LaunchURLExternally(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                // The callback receives the URL by ref, so it can change the address that is
                // raised and opened, and returning false cancels the launch; null or empty URLs
                // are ignored silently.
                if (this.ValidateLaunchURLExternallyRequestCB == null || this.ValidateLaunchURLExternallyRequestCB(this, ref url))
                {
                    this.RaiseBrowserWillLaunchUrlEvent(url, true);
                    UnityEngine.Application.OpenURL(url);
                }
            }
        }

        private void RaiseBrowserWillLaunchUrlEvent(string url, bool external)
        {
            if (this.BrowserWillLaunchUrlEvent != null)
                this.BrowserWillLaunchUrlEvent(this, url, external);
        }
    }
}
