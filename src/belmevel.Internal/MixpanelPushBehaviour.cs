/*
 * Ties push-notification registration to the analytics session. On start, the component removes
 * itself if the device cannot receive notifications; otherwise it asks to register when remote
 * notifications are not yet enabled. While the component is enabled, every analytics session start
 * sends the device token as a user property. The property key is chosen by platform, and only
 * Android and iPhone produce a key.
 */
using UnityEngine;
using Zenvoro.Content.ARP;
using Brilarex.Utils;

namespace belmevel.Internal
{
	/// <summary>
	/// Mixpanel behaviour for managing push notifications.
	/// </summary>
	public class MixpanelPushBehaviour : MonoBehaviour
	{
		private INotificationBridge notificationBridge { get { return NotificationUtilManager.SharedInstance; } }

		void Start()
		{
			// Unity calls OnEnable before Start, so the listener is already attached here. Destroy
			// then leads to OnDisable, which detaches it.
			if (!notificationBridge.NotificationsSupported)
			{
				// this is no use to us if this device or platform do not support them
				Destroy(this);
				return;
			}

			RegisterDeviceForNotifications();
		}

		void OnEnable()
		{
			RegisterListeners();
		}

		void OnDisable()
		{
			UnregisterListeners();
		}

		private void RegisterListeners()
		{
			// Removing the handler first keeps repeated enables from subscribing it twice;
			// removing a handler that is not subscribed does nothing.
			UnregisterListeners();

			ARPlatformAnalytics.SharedInstance.SessionStarted += HandleAnalyticsSessionStarted;
		}

		private void UnregisterListeners()
		{
			ARPlatformAnalytics.SharedInstance.SessionStarted -= HandleAnalyticsSessionStarted;
		}

		private void RegisterDeviceForNotifications()
		{
			if (!notificationBridge.NotificationsSupported)
			{
				return;
			}

			// Registration is requested only while remote notifications are off, so restarts do
			// not prompt again.
			if (notificationBridge.RemoteNotificationsEnabled)
			{
				return;
			}

			notificationBridge.RegisterForNotifications();
		}

		private void UpdateMixpanel()
		{
			if (!notificationBridge.NotificationsSupported)
			{
				return;
			}

			if (!notificationBridge.RemoteNotificationsEnabled)
			{
				return;
			}

			// The token can still be empty just after registration, so nothing is sent until a
			// later session start.
			string deviceToken = notificationBridge.GetDeviceToken();
			if (string.IsNullOrEmpty(deviceToken))
			{
				return;
			}

			string registrationPropertyKey = null;
			switch (Application.platform)
			{
			case RuntimePlatform.Android:
				registrationPropertyKey = "$android_devices";
				break;
			case RuntimePlatform.IPhonePlayer:
				registrationPropertyKey = "$ios_devices";
				break;
			default:
				if (Application.isEditor)
				{
					registrationPropertyKey = string.Empty;
				}
				else
				{
					registrationPropertyKey = string.Empty;
				}
				break;
			}
			// Platforms other than Android and iPhone leave the key empty, so their token is never
			// sent.
			if (string.IsNullOrEmpty(registrationPropertyKey))
			{
				return;
			}

			ARPlatformAnalytics.SharedInstance.SetUserProperty(registrationPropertyKey, deviceToken, "union");
		}

		private void HandleAnalyticsSessionStarted()
		{
			UpdateMixpanel();
		}
	}
}
