/*
 * Shows Android system dialogs through the Java class brilarex.unity.UnityDialogBridge, reached
 * over JNI. The class handle is looked up on first use and cached until Dispose, which also calls
 * Binding_DestroyInstance before releasing it. SetMsgReceiver hands Java only the receiver's
 * object name. Java call failures are logged as warnings and never thrown.
 */
using UnityEngine;
using System;

namespace Brilarex.Utils
{
	public class SystemDialogBridgeAndroid : IDisposable, ISystemDialogBridge
	{
		public SystemDialogBridgeAndroid ()
		{
		}




		#region ISystemDialogBridge members

		public void OpenDialog (int tag, string title, string msg, string cancelButtonMsg)
		{
			// Both public methods end in the same Java call. Absent buttons are sent as empty
			// strings, and the neutral button is always empty.
			PerformOpenDialog( tag, title, msg, cancelButtonMsg, string.Empty, string.Empty );
		}

		public void OpenChoiceDialog (int tag, string title, string msg, string cancelButtonMsg, string confirmButtonMsg)
		{
			PerformOpenDialog( tag, title, msg, cancelButtonMsg, confirmButtonMsg, string.Empty );
		}

		#endregion

		public void SetMsgReceiver<T>(T receiver) where T : MonoBehaviour, ISystemDialogMessageReceiver
		{
			var alertBridgeClass = AlertBridgeClass;

			if( alertBridgeClass != null )
			{
				string objectName;

				// A null receiver is sent as an empty name.
				if( receiver != null )
				{
					objectName = receiver.name;
				}
				else
				{
					objectName = string.Empty;
				}

				try
				{
					alertBridgeClass.CallStatic( "Binding_SetUnityReceiverName", objectName );
				}
				catch( Exception err )
				{
					Debug.LogWarning( "SystemDialogBridgeAndroid.SetMsgReceiver failed: " + err.Message );
				}
			}
		}

		#region IDisposable implementation

		public void Dispose ()
		{
			// Does nothing if the class was never linked or failed to link.
			if( this.cachedAlertBridgeClass != null )
			{
				try
				{
					// An error from the Java teardown is swallowed so that the handle is still
					// disposed and cleared.
					this.cachedAlertBridgeClass.CallStatic( "Binding_DestroyInstance" );
				}
				catch
				{
					
				}
				finally
				{
					this.cachedAlertBridgeClass.Dispose();
					this.cachedAlertBridgeClass = null;
				}
			}
		}

		#endregion


		AndroidJavaClass cachedAlertBridgeClass;
		AndroidJavaClass AlertBridgeClass
		{
			get
			{
				// On a lookup failure, the message of each nested exception is logged and the
				// cache stays null. Every later access therefore tries the lookup again.
				if( this.cachedAlertBridgeClass == null )
				{
					try
					{
						this.cachedAlertBridgeClass = this.GenerateBridgeActivityClass();
					}
					catch( Exception err )
					{
						string error_msg = "Failed to link alert bridge: ";

						//Pick apart the exception data
						while( err != null )
						{
							error_msg += "\n=======\n" + err.Message;


							err = err.InnerException;
						}

						Debug.LogWarning( error_msg );


						if( this.cachedAlertBridgeClass != null )
						{
							this.cachedAlertBridgeClass.Dispose();
							this.cachedAlertBridgeClass = null;
						}
					}
				}
				return this.cachedAlertBridgeClass;
			}
		}


		void PerformOpenDialog(int id, string title, string msg, string cancelButton, string okButton, string neutralButton)
		{
			AndroidJavaClass alertBridgeClass = this.AlertBridgeClass;

			if( alertBridgeClass != null )
			{
				try
				{
					// The JNI argument order must match the Java method: id, title, message,
					// cancel, ok, neutral.
					alertBridgeClass.CallStatic( "Binding_ShowDialog", id, title, msg, cancelButton, okButton, neutralButton );
				}
				catch( Exception err )
				{
					Debug.LogWarning( "SystemDialogBridgeAndroid.OpenDialog failed: " + err.Message );
				}
			}
		}


		AndroidJavaClass GenerateBridgeActivityClass()
		{
			AndroidJavaClass result = null;

			try
			{
				result = new AndroidJavaClass( "brilarex.unity.UnityDialogBridge" );
			}
			catch( Exception err )
			{
				if( result != null )
				{
					result.Dispose();
					result = null;
				}


				// Wraps the lookup error as the inner exception, so AlertBridgeClass can log the
				// whole chain.
				throw new Exception( "Failed to find android java class", err );
			}


			return result;
		}
	}
}
