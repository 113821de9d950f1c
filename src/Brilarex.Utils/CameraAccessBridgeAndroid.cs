/*
 * Android camera-access bridge. It always reports access as authorised. Dialog requests and
 * receiver registration only log that they are not needed on this platform. Dispose has nothing to
 * release.
 */
using UnityEngine;
using System;

namespace Brilarex.Utils
{
	public class CameraAccessBridgeAndroid : IDisposable, ICameraAccessBridge
	{
		public CameraAccessBridgeAndroid ()
		{
		}

		#region ICameraAccessBridge implementation

		public bool IsCameraAccessAuthorised ()
		{
			return true;
		}


		public void RequestCameraAccessDialog ()
		{
			Debug.Log( "CameraAccessBridgeAndroid.RequestCameraAccessDialog:  should not be required on this platform" );
		}

		#endregion

		public void SetMsgReceiver<T>(T receiver) where T : MonoBehaviour, ICameraAccessBridgeMessageReceiver
		{
			Debug.Log( "CameraAccessBridgeAndroid.SetMsgReceiver:  should not be required on this platform" );
		}

		#region IDisposable implementation

		public void Dispose ()
		{

		}

		#endregion
	}
}
