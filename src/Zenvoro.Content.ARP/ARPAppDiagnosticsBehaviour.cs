using UnityEngine;
using belmevel.Internal;

namespace Zenvoro.Content.ARP
{
	// Answers the page's diagnostics report request with the device, the unlock code and the cache,
	// in the log and in the page's console.
	public class ARPAppDiagnosticsBehaviour : MonoBehaviour
	{
		void OnEnable()
		{
			// Subscribed only while enabled, so a disabled or destroyed behaviour is not called.
			// SharedInstance makes the controller if needed.
			ARPCoherentControllerManager.SharedInstance.DiagnosticsReportRequestEvent += OnDiagnosticsReportRequest;
		}

		void OnDisable()
		{
			ARPCoherentControllerManager.SharedInstance.DiagnosticsReportRequestEvent -= OnDiagnosticsReportRequest;
		}

		void OnDiagnosticsReportRequest()
		{
			string report = "Platform: " + Application.platform
				+ "\nDevice: " + SystemInfo.deviceModel
				+ "\nOS: " + SystemInfo.operatingSystem
				+ "\nUnlock code: " + ARPAuthHelper.GetUnlockCode()
				+ "\nCache: " + BelmevelResources.SharedInstance.SyncUtil.GenerateCurrentCacheStatusJSON();
			Debug.Log("ARPAppDiagnosticsBehaviour: " + report);
			// Without a joined bridge the page's copy is dropped, but the Unity log still has the
			// report.
			ARPCoherentControllerManager.SharedInstance.ConsoleLog(report);
		}
	}
}
