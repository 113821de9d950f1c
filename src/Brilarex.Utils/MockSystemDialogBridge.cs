using UnityEngine;
using System;

namespace Brilarex.Utils
{
	public class MockSystemDialogBridge : IDisposable, ISystemDialogBridge
	{
		public bool UseMockGUI = true;

		public MockSystemDialogBridge ()
		{
		}

		MonoBehaviour cached_MsgReceiver;






		#region ISystemDialogBridge implementation
		public void OpenDialog (int tag, string title, string msg, string cancelButtonMsg)
		{
			if( UseMockGUI )
			{
				MockSystemDialogGUIBehaviour.Create( cached_MsgReceiver, tag, title, msg, cancelButtonMsg, null );
			}
			else 
			{
				// Without the GUI, the single-button dialog answers with its cancel text. The
				// choice dialog answers with its confirm text. For example, tag 3 with cancel text
				// "OK" sends "OK|3".
				if( cached_MsgReceiver != null )
				{
					cached_MsgReceiver.SendMessage( 
						"AlertDismissed", 
						cancelButtonMsg + "|" + tag.ToString() 
					);
				}
			}
		}

		public void OpenChoiceDialog (int tag, string title, string msg, string cancelButtonMsg, string confirmButtonMsg)
		{
			if( UseMockGUI )
			{
				MockSystemDialogGUIBehaviour.Create( cached_MsgReceiver, tag, title, msg, cancelButtonMsg, confirmButtonMsg );
			}
			else 
			{
				if( cached_MsgReceiver != null )
				{
					cached_MsgReceiver.SendMessage( 
						"AlertDismissed", 
						confirmButtonMsg + "|" + tag.ToString() 
					);
				}
			}
		}



		public void SetMsgReceiver<T> (T receiver) where T : MonoBehaviour, ISystemDialogMessageReceiver
		{
			cached_MsgReceiver = receiver;
		}
		#endregion

		#region IDisposable implementation
		public void Dispose ()
		{
			
		}
		#endregion

	}
}
