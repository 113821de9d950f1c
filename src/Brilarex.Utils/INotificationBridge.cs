/*
 * Registers the device for notifications and reads back its device token.
 */
using UnityEngine;

namespace Brilarex.Utils {
	public interface INotificationBridge {
	  bool NotificationsSupported { get; }
	
	  bool RemoteNotificationsEnabled { get; }
	
	  void RegisterForNotifications();
	
	  string GetDeviceToken();
	}
}
