namespace Zenvoro.Analytics
{
	//the device, as an upload tells it to the analytics service
	public class ZenvoroAnalyticDeviceInfo
	{
		public string DeviceID {get; set;}
		/// <summary>
		/// MixpanelUploadOp sends DeviceModel as $model and OperatingSystem as $os.
		/// </summary>
		public string DeviceModel {get; set;}
		public string OperatingSystem {get; set;}
	}
}
