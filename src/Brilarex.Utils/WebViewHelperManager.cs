using UnityEngine;

namespace Brilarex.Utils
{
	public class WebViewHelperManager
	{
		private static IWebViewHelper cachedInstance = null;
		public  static IWebViewHelper SharedInstance
		{
			get 
			{
				if (cachedInstance == null)
				{
					cachedInstance = Application.platform != RuntimePlatform.Android ? new MockWebViewHelper() : new AndroidWebViewHelper();
				}
				return cachedInstance;
			}
		}
        
		public static void DestroySharedInstance()
		{
			if (cachedInstance != null)
			{
				cachedInstance = null;
			}
		}
		
		private class AndroidWebViewHelper : IWebViewHelper
		{
			public string GetUserAgentString()
			{
                if (Application.isEditor)
                {
                    return string.Empty;
                }
                
                string userAgent = null;

#if UNITY_ANDROID && !UNITY_EDITOR
				try 
				{
					using (AndroidJavaClass system = new AndroidJavaClass("java.lang.System")) 
					{ 
					    userAgent = system.CallStatic<string>("getProperty", "http.agent"); 
					}
                } 
                catch (System.Exception e) 
                {
                    Debug.Log("AndroidWebViewHelper.GetUserAgentString: Failed to invoke: " + e.Message);
					userAgent = null;
                }
#endif
                
                return userAgent == null ? string.Empty : userAgent;
			}
		}
		
		public class MockWebViewHelper : IWebViewHelper
		{
			string cached_UserAgentString = string.Empty;
			public string GetUserAgentString()
			{
				return cached_UserAgentString;
			}
			
			public void SetUserAgentString(string toString)
			{
				cached_UserAgentString = (toString == null ? string.Empty : toString);
			}
			
			bool cached_IsCameraAccessAuthorised = false;
		}
	}
}
