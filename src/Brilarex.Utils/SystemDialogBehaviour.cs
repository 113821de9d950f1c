/*
 * Turns raw "AlertDismissed" text from a dialog bridge into a tag and a button message, then
 * raises AlertDismissedEvent with them. The expected form is "button|tag", as produced by both the
 * mock bridge and the mock GUI.
 */
using UnityEngine;
using System;


namespace Brilarex.Utils
{
	public class SystemDialogBehaviour : MonoBehaviour, ISystemDialogMessageHandler, ISystemDialogMessageReceiver
	{
		public SystemDialogBehaviour ()
		{
		}






		#region ISystemDialogMessage implementation

		public event AlertDismissedDelegate AlertDismissedEvent;

		public void AlertDismissed (string rawMsg)
		{
			int? tag = null;

			//----------
			string message = null;


			if( string.IsNullOrEmpty( rawMsg ) )
			{
				message = string.Empty;
			}
			else
			{
				//--------
				int tagIndex = rawMsg.LastIndexOf('|');


				// The text is split at the last '|', so a button text that itself contains '|'
				// survives: "A|B|2" gives message "A|B" and tag 2. When there is no '|' or it is
				// the final character, the whole string becomes the message.
				if( tagIndex != -1 
					&& tagIndex != (rawMsg.Length - 1) ) //ensure we have the 0 in a case like: "Button|0"
				{
					message = rawMsg.Substring( 0, tagIndex );

					int test_tag;

					// A non-numeric suffix still removes it from the message but leaves the tag
					// unset. For example, "OK|x" gives "OK" and tag -1.
					if( int.TryParse( rawMsg.Substring( tagIndex + 1 ), out test_tag ) == true )
					{
						tag = test_tag;
					}
				}
				else
				{
					message = rawMsg;
				}
			}




			// -1 marks a missing tag. Null or empty input ends here with an empty message.
			if( tag == null )
			{
				tag = (-1);
			}

			this.RaiseAlertDismissedEvent( tag.Value, message );
		}

		#endregion



		void RaiseAlertDismissedEvent(int tag, string dismissMessage)
		{
			if( AlertDismissedEvent != null )
			{
				AlertDismissedEvent( tag, dismissMessage );
			}
		}
	}
}
