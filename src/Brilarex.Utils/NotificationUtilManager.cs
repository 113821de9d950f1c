/*
 * Lazily supplies one notification bridge. It uses NotificationBridge_Android when that class's
 * PushNotificationsInBuild flag is true, and an in-memory mock otherwise. DestroySharedInstance
 * disposes the bridge only if it implements IDisposable, then clears the cache so the next read
 * chooses again.
 */
using UnityEngine;


namespace Brilarex.Utils
{
	public class NotificationUtilManager  
	{
		public NotificationUtilManager ()
		{
		}




		#region Singleton look-ups



		static INotificationBridge cachedInstance;

		public static INotificationBridge SharedInstance 
		{
			get
			{
				if( cachedInstance == null )
				{
					if( NotificationBridge_Android.PushNotificationsInBuild )
					{
						cachedInstance = new NotificationBridge_Android();
					}

					if( cachedInstance == null )
					{
						cachedInstance = new MockNotificationBridge();
					}
				}


				return cachedInstance;
			}
		}

		public static void DestroySharedInstance()
		{
			if( cachedInstance != null )
			{
				var disposable = cachedInstance as System.IDisposable;

				if( disposable != null )
				{
					disposable.Dispose();
				}

				cachedInstance = null;
			}
		}
		#endregion



		/// <summary>
		/// Mock with settable properties. RegisterForNotifications turns remote notifications on
		/// only when NotificationsSupported is true. GetDeviceToken returns MockDeviceToken, which
		/// is null until it is assigned.
		/// </summary>
		class MockNotificationBridge : INotificationBridge
		{
			public MockNotificationBridge ()
			{
			}

			#region INotificationBridge implementation

			public string MockDeviceToken{get;set;}


			public bool NotificationsSupported{get;set;}
			public bool RemoteNotificationsEnabled{get;set;}



			public void RegisterForNotifications ()
			{
				if( this.NotificationsSupported )
				{
					RemoteNotificationsEnabled = true;
				}
			}

			public string GetDeviceToken ()
			{
				return this.MockDeviceToken;
			}

			#endregion


		}
	}






}
