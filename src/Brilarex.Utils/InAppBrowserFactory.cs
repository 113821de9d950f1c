using System;

using UnityEngine;

namespace Brilarex.Utils
{
	public class InAppBrowserFactory
	{
		public static IInAppBrowser CreateBrowser()
		{
			try
			{
				return PerformCreateInAppBrowser();
			}
			catch (Exception ex)
			{
				Debug.LogWarning("Failed to create browser: " + ex.Message);
			}
			return null;
		}
		
		private static IInAppBrowser PerformCreateInAppBrowser()
		{
			IInAppBrowser browser = 
#if UNITY_ANDROID
                    AndroidInAppBrowser.BrowserClassesInBuild ? new AndroidInAppBrowser() : null;
#else
#warning "InAppBrowser not support for this platform"
					
			null;
#endif

			return browser;
		}
	}

#if UNITY_ANDROID
	internal class AndroidInAppBrowser : IInAppBrowser
	{
		private static readonly string browserBindingClassName = "zenvoro.com.inappbrowser.BrowserBinding";
		
		public bool BrowsingSupported 
		{
			get
			{
				return browserClassesInBuild;
			}
		}
		
		private static bool? browserBindingClassFound	= null;
		public  static bool BrowserClassesInBuild 
		{
			get { return browserClassesInBuild; }
		}
		private static bool browserClassesInBuild
		{
			get
			{
				if (!browserBindingClassFound.HasValue)
				{
					if (Application.isEditor)
					{
						browserBindingClassFound = false;
					}
					else
					{
						try
						{
							IntPtr browserBindingClass = AndroidJNI.FindClass(browserBindingClassName);
							browserBindingClassFound = (browserBindingClass != IntPtr.Zero);
						}
						catch
						{
							browserBindingClassFound = false;
						}
					}
				}
				return browserBindingClassFound.Value;
			}
		}
		
        public bool IsActive { get; private set; }
        public bool IsVisible { get; private set; }
        
        public AndroidInAppBrowser()
		{
			NativeMessageCoordinator.SharedInstance.NativeMessageReceived += OnNativeMessageReceived;
		}
		
		~AndroidInAppBrowser()
		{
			NativeMessageCoordinator.SharedInstance.NativeMessageReceived -= OnNativeMessageReceived;
		}
		
		public void Create(string url, bool show, bool oneShot)
		{
			if (!BrowsingSupported)
				return;
			
			LaunchBrowser(url, !oneShot, true);
		}

		public void Close()
		{
			if (!BrowsingSupported)
				return;
			
			using(var browserBindingClass = new AndroidJavaClass(browserBindingClassName)) 
            {
                browserBindingClass.CallStatic("CloseBrowser");
            }
		}
		
		public void Navigate(string url)
		{
			if (!BrowsingSupported)
				return;
			
			if (IsActive)
			{
				using(var browserBindingClass = new AndroidJavaClass(browserBindingClassName)) 
				{
	                browserBindingClass.CallStatic("NavigateBrowser", url);
	            }
			}
			else
			{
				LaunchBrowser(url, false, true);
			}
		}
		
		public void Show()
		{
			if (!BrowsingSupported)
				return;
			
			LaunchBrowser(null, false, true);
		}
		
		public void Hide()
		{
			Close();
		}

        // ANDROID LAUNCH

        private void LaunchBrowser(string url = null, bool persistent = false, bool clearPrevHistory = true)
        {
            using(AndroidJavaClass bindingClass = new AndroidJavaClass(browserBindingClassName)) 
            {
                bindingClass.CallStatic("LaunchBrowser", url, persistent, clearPrevHistory);
            }
        }
		
		// NATIVE MESSAGES
		
		private void OnNativeMessageReceived(string msg)
		{
			msg = msg.StartsWith("WVHBinding") ? msg.Substring("WVHBinding".Length) : null;
			if (string.IsNullOrEmpty(msg)) return;
			
			Debug.Log("AndroidInAppBrowser.OnNativeMessageReceived: " + msg);
			
			switch (msg)
			{
				case "BrowserCreated":
				{
					IsActive = true;
					break;
				}
				
				case "BrowserDestroyed":
				{
					IsActive = false;
					IsVisible = false;
					break;
				}
				
				case "BrowserShown":
				{
					IsVisible = true;
					break;
				}
				
				case "BrowserHidden":
				{
					IsVisible = false;
					break;
				}
			}
		}
	}
#endif // UNITY_ANDROID
}
