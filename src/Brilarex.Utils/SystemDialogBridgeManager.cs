/*
 * Lazily creates one system-dialog bridge: the Android one on Android and the mock on every other
 * platform. DestroySharedInstance disposes it and clears the cache, so a later read builds a new
 * one.
 */
using UnityEngine;

namespace Brilarex.Utils
{
	public class SystemDialogBridgeManager 
	{
		public SystemDialogBridgeManager ()
		{
		}



		static ISystemDialogBridge cachedInstance;

		public static ISystemDialogBridge SharedInstance 
		{
			get
			{
				if( cachedInstance == null )
				{
					cachedInstance = GenerateBridgeForCurrentDevice();
				}


				return cachedInstance;
			}
		}

		public static void DestroySharedInstance()
		{
			if( cachedInstance != null )
			{
				cachedInstance.Dispose();
				cachedInstance = null;
			}
		}

		static ISystemDialogBridge GenerateBridgeForCurrentDevice()
		{
			if( Application.platform != RuntimePlatform.Android )
			{
				return new MockSystemDialogBridge();
			}
			return new SystemDialogBridgeAndroid();
		} 
	}
}
