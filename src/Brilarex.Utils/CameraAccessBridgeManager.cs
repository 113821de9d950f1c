/*
 * Lazily creates one camera-access bridge for the process: the Android one on Android and the mock
 * on every other platform. DestroySharedInstance disposes it and clears the cache, so the next
 * SharedInstance read builds a fresh one.
 */
using UnityEngine;

namespace Brilarex.Utils
{
	public class CameraAccessBridgeManager
	{
		public CameraAccessBridgeManager ()
		{
		}

		static ICameraAccessBridge cachedInstance;

		public static ICameraAccessBridge SharedInstance 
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

		static ICameraAccessBridge GenerateBridgeForCurrentDevice()
		{
			if( Application.platform != RuntimePlatform.Android )
			{
				return new MockCameraAccessBridge();
			}
			return new CameraAccessBridgeAndroid();
		} 
	}
}
