using UnityEngine;

namespace Brilarex.Utils {
	public interface INotificationBridge {
	  bool NotificationsSupported { get; }
	
	  bool RemoteNoticationsEnabled { get; }
	
	  void RegisterForNotifications();
	
	  string GetDeviceToken();
	}
}
