using UnityEngine;
using System;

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

		public bool RemoteNoticationsEnabled
		{
			get
			{
				return CallBinding<bool>( "Binding_RemoteNotificationsEnabled" );
			}
		}

		public void RegisterForNotifications ()
		{
			try
			{
				using( AndroidJavaClass jc = new AndroidJavaClass( "brilarex.unity.UnityNotificationBridge" ) )
				{
					jc.CallStatic( "Binding_RegisterForNotifications" );
				}
			}
			catch( Exception err )
			{
				Debug.LogWarning( "NotificationBridge_Android.RegisterForNotifications failed: " + err.Message );
			}
		}

		public string GetDeviceToken ()
		{
			return CallBinding<string>( "Binding_GetDeviceToken" );
		}

		#endregion



		T CallBinding<T>(string methodName)
		{
			try
			{
				using( AndroidJavaClass jc = new AndroidJavaClass( "brilarex.unity.UnityNotificationBridge" ) )
				{
					return jc.CallStatic<T>( methodName );
				}
			}
			catch( Exception err )
			{
				Debug.LogWarning( "NotificationBridge_Android." + methodName + " failed: " + err.Message );
				return default(T);
			}
		}
	}
}
