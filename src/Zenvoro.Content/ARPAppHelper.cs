using UnityEngine;
using System;
using System.IO;
using Zenvoro.Content.ARP;
using belmevel.Internal;

namespace Zenvoro.Content
{
	public static class ARPAppHelper
	{
		/// <summary>
		/// Built from the engine on the first read, then reused.
		/// </summary>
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

		/// <summary>
		/// The User-Agent of the app's requests: the app and its ARP version, then the platform, device, OS, Unity version and build.
		/// </summary>
		public static string GenerateCustomUserAgentString()
		{
			IARPAppInfo appInfo = CurrentAppInfo;
			return string.Format("Zenvoro/{0} ({1}; {2}; {3}) Unity/{4} Build/{5}",
				appInfo.GetPrimaryARPVersion(), appInfo.GetPrimaryPlatform(), SystemInfo.deviceModel, SystemInfo.operatingSystem,
				appInfo.GetUnityVersion(), appInfo.GetARPBuildNumber());
		}

		/// <summary>
		/// The manifest of a manifest entry of the cache: the first of its zip files, unpacked in the file database, that opens.
		/// </summary>
		public static IARPManifest GenerateManifest (IManifestDBEntry forEntry, IARPFileDB fileDB, IARPAppInfo appInfo)
		{
			// A manifest entry without a file list gives no manifest, not an error.
			if (forEntry.FileIDs == null)
				return null;

			foreach (string fileID in forEntry.FileIDs)
			{
				IARPFileDBEntry file = fileDB.FindEntry( fileID );
				// Only zip entries that have a path are tried; the rest are passed over.
				if (file == null || file.ItemType != ARPFileDBEntryType.Zip || String.IsNullOrEmpty( file.Path ))
					continue;

				IARPManifest manifest = ARPUnpackOp.OpenUnpackedARP( appInfo, file.Path );
				if (manifest != null)
					return manifest;
			}

			return null;
		}

		/// <summary>
		/// Whether a cached channel can load without a download: its manifest, and if asked each of its scenes' manifests,
		/// unpacked in the file database.
		/// </summary>
		public static bool HasUnpackedChannel (string channelID, bool includeScenes)
		{
			ISyncUtil sync = BelmevelResources.SharedInstance.SyncUtil;
			IChannelDBEntry channel = sync.ChannelBridge.FindEntry( channelID );
			// A missing channel, or one whose manifest is not unpacked, answers false before any
			// scene is looked up.
			if (channel == null || !HasUnpackedManifest( sync, channel.ManifestID ))
				return false;

			// When scenes are asked for, a channel with no scene list still passes.
			if (includeScenes && channel.SceneIDs != null)
			{
				foreach (string sceneID in channel.SceneIDs)
				{
					ISceneDBEntry scene = sync.SceneBridge.FindEntry( sceneID );
					if (scene == null || !HasUnpackedManifest( sync, scene.ManifestID ))
						return false;
				}
			}

			return true;
		}

		static bool HasUnpackedManifest (ISyncUtil sync, string manifestID)
		{
			IManifestDBEntry manifest = sync.ManifestBridge.FindEntry( manifestID );
			if (manifest == null || manifest.FileIDs == null)
				return false;

			foreach (string fileID in manifest.FileIDs)
			{
				IARPFileDBEntry file = sync.ARPFileBridge.FindEntry( fileID );
				// Unpacked means the folder at the file's path holds manifest.xml; one such zip is
				// enough.
				if (file != null && file.ItemType == ARPFileDBEntryType.Zip && File.Exists( file.Path + "/manifest.xml" ))
					return true;
			}

			return false;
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

			// Every other platform is reported as Unknown.
			return ContentPlatform.Unknown;
		}

		static IMajMinBuildInfo VersionFromString (string str)
		{
			// A missing version string gives null.
			if (String.IsNullOrEmpty( str ))
				return null;

			string[] parts = str.Split( '.' );
			MajMinBuildInfo version;
			// "5.3.4f1" is parsed as "5.3" and "2" as "2"; if that fails to parse, the result is
			// null.
			if (MajMinBuildInfo.TryParse( parts.Length > 1 ? parts[0] + "." + parts[1] : parts[0], out version ))
				return version;

			return null;
		}
	}
}
