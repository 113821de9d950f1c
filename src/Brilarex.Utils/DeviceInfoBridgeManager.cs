/*
 * Hands out one shared IDeviceInfo, made on the first read of SharedInstance and reused
 * afterwards, whose resolution comes straight from Unity's Screen.
 */
using UnityEngine;

namespace Brilarex.Utils
{
	public class DeviceInfoBridgeManager
	{
		#region Singleton look-ups

		static IDeviceInfo cachedInstance;

		public static IDeviceInfo SharedInstance
		{
			get
			{
				if( cachedInstance == null )
				{
					cachedInstance = new ScreenDeviceInfo();
				}

				return cachedInstance;
			}
		}
		#endregion

		class ScreenDeviceInfo : IDeviceInfo
		{
			#region IDeviceInfo implementation

			public Resolution GetScreenResolution ()
			{
				Resolution res = new Resolution();
				// Read on every call, so the result follows the current screen size; the other
				// Resolution fields keep their default values.
				res.width = Screen.width;
				res.height = Screen.height;
				return res;
			}

			#endregion
		}
	}
}
