/*
 * Receives camera-authorisation changes as text, turns them into a boolean and passes that to
 * subscribers of CameraAuthorisationStatusChangedEvent. The mock bridge sends bool.ToString output
 * such as "True". Null or unparsable text is dropped without raising the event.
 */
using UnityEngine;
using System;

namespace Brilarex.Utils
{
	public class CameraAccessBehaviour : MonoBehaviour, ICameraAccessBridgeMessageHandler, ICameraAccessBridgeMessageReceiver
	{
		public CameraAccessBehaviour()
		{

		}


		public event CameraAuthorisationStatusChangedDelegate CameraAuthorisationStatusChangedEvent;

		#region CameraAccessBridgeMessage members



		public void CameraAccessAuthorisationChanged (string msg)
		{
			bool? parsed_result = null;

			//----------
			if( msg != null )
			{
				bool test_result;

				if( Boolean.TryParse( msg.ToLower(), out test_result ) == true )
				{
					parsed_result = test_result;
				}
			}

			//----------
			if( parsed_result != null )
			{
				RaiseCameraAuthorisationStatusChangedEvent( parsed_result.Value );
			}
		}

		#endregion



		/// <summary>
		/// Raises the event only when a handler is attached. The parsed value is passed through
		/// unchanged.
		/// </summary>
		void RaiseCameraAuthorisationStatusChangedEvent(bool authorisation)
		{
			if( CameraAuthorisationStatusChangedEvent != null )
			{
				CameraAuthorisationStatusChangedEvent( authorisation );
			}
		}
	}
}
