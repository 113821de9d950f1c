/*
 * Copies identification data out of an IARPAppInfo into a struct that Coherent can bind to the UI:
 * the platform name, the build number, the product and engine version parts, an install GUID and a
 * comma-joined list of available VR SDKs.
 */
using UnityEngine;
using Coherent.UI.Mobile.Binding;

namespace Zenvoro.Content.ARP
{
	[CoherentType(PropertyBindingFlags.All)]
	public struct BuildInfo
	{
		public string Platform;
		public string UniqueDeviceID;

		public int ARPBuildNumber;
		public int ARPVersionMajor;
		public int ARPVersionMinor;

		public int UnityVersionMajor;
		public int UnityVersionMinor;
		public string SupportedVRSDKs;

		/// <summary>
		/// A null appInfo leaves every field at its default: null strings and zero numbers.
		/// </summary>
		public BuildInfo (IARPAppInfo appInfo) : this()
		{
			if( appInfo != null)
			{
				Platform = appInfo.GetPrimaryPlatform().ToString();
				ARPBuildNumber = appInfo.GetARPBuildNumber();

				IMajMinBuildInfo arpVersion = appInfo.GetPrimaryARPVersion();
				if (arpVersion != null)
				{
					ARPVersionMajor = arpVersion.MajorNumber;
					// A version with no minor part reports -1, so "1" gives Major 1, Minor -1. A
					// null version object leaves both at 0.
					ARPVersionMinor = arpVersion.MinorNumber.HasValue ? arpVersion.MinorNumber.Value : -1;
				}

				IMajMinBuildInfo unityVersion = appInfo.GetUnityVersion();
				if (unityVersion != null)
				{
					UnityVersionMajor = unityVersion.MajorNumber;
					UnityVersionMinor = unityVersion.MinorNumber.HasValue ? unityVersion.MinorNumber.Value : -1;
				}
				
				UniqueDeviceID = ZenvoroVersion.GetUniqueInstallGUID();
				SupportedVRSDKs = string.Join( ",", Zenvoro.VR.VRHelper.SharedInstance.AvailableSDKs );
			}
		}

	}
}
