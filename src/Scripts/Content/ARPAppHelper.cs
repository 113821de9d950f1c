using UnityEngine;
using System;
using Zenvoro.Content.ARP;

namespace Zenvoro.Content
{
	public static class ARPAppHelper
	{
		static IARPAppInfo currentAppInfo;

		/// <summary>
		/// The running app, as the engine reports it: its platform, its version (Application.version) as the ARP version,
		/// no build number (-1), and the Unity version; versions are read as their first two numbers ("5.3.4f1" is 5.3).
		/// </summary>
		public static IARPAppInfo CurrentAppInfo
		{
			get
			{
				if (currentAppInfo == null)
				{
					currentAppInfo = new ARPAppInfo(
						PlatformForRuntime( Application.platform ),
						VersionFromString( Application.version ),
						-1,
						VersionFromString( Application.unityVersion ));
				}
				return currentAppInfo;
			}
		}

		static ContentPlatform PlatformForRuntime (RuntimePlatform platform)
		{
			switch (platform)
			{
				case RuntimePlatform.IPhonePlayer:
					return ContentPlatform.iOS;
				case RuntimePlatform.Android:
					return ContentPlatform.Android;
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
					return ContentPlatform.OSX;
				case RuntimePlatform.WindowsEditor:
				case RuntimePlatform.WindowsPlayer:
					return ContentPlatform.Windows;
			}

			return ContentPlatform.Unknown;
		}

		static IMajMinBuildInfo VersionFromString (string str)
		{
			if (String.IsNullOrEmpty( str ))
				return null;

			string[] parts = str.Split( '.' );
			MajMinBuildInfo version;
			if (MajMinBuildInfo.TryParse( parts.Length > 1 ? parts[0] + "." + parts[1] : parts[0], out version ))
				return version;

			return null;
		}
	}
}
