using UnityEngine;
using System;

namespace Brilarex.Utils
{
	public class MockCameraAccessBridge : IDisposable, ICameraAccessBridge
	{
		MonoBehaviour cached_MsgReceiver;
		bool cached_IsCameraAccessAuthorised;

		public MockCameraAccessBridge ()
		{
			// This goes through the setter. The flag starts false, so this is a change, but no
			// receiver is set yet, so nothing is sent.
			Mock_IsCameraAccessAuthorised = true;
		}


		public bool Mock_IsCameraAccessAuthorised
		{
			set
			{
				// Assigning the current value again sends no message.
				if( cached_IsCameraAccessAuthorised != value )
				{
					cached_IsCameraAccessAuthorised = value;


					if( cached_MsgReceiver != null )
					{
						cached_MsgReceiver.SendMessage( 
							"CameraAccessAuthorisationChanged",
							cached_IsCameraAccessAuthorised.ToString(),
							SendMessageOptions.DontRequireReceiver
						);
					}
				}
			}

			get
			{
				return cached_IsCameraAccessAuthorised;
			}
		}



		#region CameraAccessBridge implementation

		public bool IsCameraAccessAuthorised ()
		{
			return Mock_IsCameraAccessAuthorised;
		}

		public void RequestCameraAccessDialog ()
		{

		}

		#endregion


		public void SetMsgReceiver<T>(T receiver) where T : MonoBehaviour, ICameraAccessBridgeMessageReceiver
		{
			cached_MsgReceiver = receiver;
		}

		#region IDisposable implementation
		public void Dispose ()
		{

		}
		#endregion

	}
}
