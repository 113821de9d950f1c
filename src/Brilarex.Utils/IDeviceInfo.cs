/*
 * Reports the device screen resolution as a Unity Resolution value.
 */
namespace Brilarex.Utils {

	public interface IDeviceInfo {
	  UnityEngine.Resolution GetScreenResolution();
	}
}
