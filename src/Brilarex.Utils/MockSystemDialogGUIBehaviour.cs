/*
 * Draws a temporary immediate-mode dialog with a title, a message and up to two buttons. Create
 * builds it on a new GameObject of its own. When a button is clicked, it sends "AlertDismissed"
 * with "button text|tag" to its receiver and destroys its GameObject, so each instance delivers at
 * most one answer.
 */
using UnityEngine;

namespace Brilarex.Utils
{
	public class MockSystemDialogGUIBehaviour : MonoBehaviour
	{
		public int Tag;

		public string Title;
		public string Message;
		public string CancelButtonMessage;
		public string ConfirmButtonMessage;

		public MonoBehaviour Receiver;

		public MockSystemDialogGUIBehaviour ()
		{
		}




		void OnGUI()
		{
			// In Unity's GUI, a lower depth is drawn on top, so this keeps the dialog above other
			// OnGUI output.
			GUI.depth = -9999999;


			Rect rect = new Rect( 0.0f, 0.0f, Screen.width / 2, Screen.height / 2 );
			// Placing the centre at the rect's own width and height centres a half-screen box. On
			// an 800x600 screen it spans x 200 to 600 and y 150 to 450.
			rect.center = new Vector2( rect.width, rect.height );


			Rect subrec = rect;
			// The box is split into three equal rows: the title, the message, and a button row.
			subrec.height = rect.height / 3.0f;

			GUI.Box( rect, string.Empty );
			GUI.Label( subrec, Title );


			subrec.y += subrec.height;
			GUI.Label( subrec, Message );


			subrec.y += subrec.height;
			// The button row is halved: cancel goes on the left and confirm on the right.
			subrec.width = subrec.width / 2.0f;
			if( string.IsNullOrEmpty( CancelButtonMessage ) == false )
			{
				if( GUI.Button( subrec, CancelButtonMessage ) )
				{
					SendAndDestroy(CancelButtonMessage);
				}
			}

			// The confirm button keeps the right half even when no cancel button is drawn.
			subrec.x += subrec.width;
			if( string.IsNullOrEmpty( ConfirmButtonMessage ) == false )
			{
				if( GUI.Button( subrec, ConfirmButtonMessage ) )
				{
					SendAndDestroy(ConfirmButtonMessage);
				}
			}
		}


		void SendAndDestroy(string message)
		{
			if( this.Receiver != null 
				&& string.IsNullOrEmpty( message ) == false )
			{
				Receiver.SendMessage( "AlertDismissed", message + "|" + Tag );
			}
	
			Destroy( this.gameObject );
		}


		public static MockSystemDialogGUIBehaviour Create(MonoBehaviour receiver, int tag, string title, string msg, string cancelButtonMsg, string confirmButtonMsg)
		{
			var behaviour = (new GameObject( "MockDialogGUI" )).AddComponent<MockSystemDialogGUIBehaviour>();


			behaviour.Receiver = receiver;


			behaviour.Tag = tag;

			behaviour.Title = title;
			behaviour.Message = msg;
			behaviour.CancelButtonMessage = cancelButtonMsg;
			behaviour.ConfirmButtonMessage = confirmButtonMsg;


			return behaviour;
		}
	}
}
