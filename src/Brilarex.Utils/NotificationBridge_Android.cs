/*
 * Answers the notification bridge through static methods of a single Java class, reached with
 * AndroidJavaClass; each call opens its own class handle and releases it when done.
 */
using UnityEngine;

namespace Brilarex.Utils
{
	public class NotificationBridge_Android : INotificationBridge
	{
		public NotificationBridge_Android ()
		{
		}



		// The push plugin ships with the Android build only.
		public static bool PushNotificationsInBuild
		{
			get
			{
				// Checks only the running platform and never calls into Java, so it is safe to ask
				// before any binding call.
				return Application.platform == RuntimePlatform.Android;
			}
		}

		#region INotificationBridge implementation

		public bool NotificationsSupported
		{
			get
			{
				return CallBinding<bool>( "Binding_NotificationsSupported" );
			}
		}

		public bool RemoteNotificationsEnabled
		{
			get
			{
				return CallBinding<bool>( "Binding_RemoteNotificationsEnabled" );
			}
		}

		public void RegisterForNotifications ()
		{
			using( AndroidJavaClass jc = new AndroidJavaClass( "brilarex.unity.UnityNotificationBridge" ) )
			{
				jc.CallStatic( "Binding_RegisterForNotifications" );
			}
		}

		public string GetDeviceToken ()
		{
			return CallBinding<string>( "Binding_GetDeviceToken" );
		}

		#endregion



		/// <summary>
		/// Calls the named static Java method with no arguments and returns its value as T; the
		/// using block releases the handle even when the call throws.
		/// </summary>
		T CallBinding<T>(string methodName)
		{
			using( AndroidJavaClass jc = new AndroidJavaClass( "brilarex.unity.UnityNotificationBridge" ) )
			{
				return jc.CallStatic<T>( methodName );
			}
		}
	}
}
