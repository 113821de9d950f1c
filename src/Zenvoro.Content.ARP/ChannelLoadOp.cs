/*
 * Loads a downloaded channel from the local cache. It resolves the channel and each of its scenes
 * through the channel, scene, manifest and file databases into manifests opened from unpacked
 * files. Then it loads the channel's ChannelUI content one load operation at a time, records the
 * load time and publishes the result as LoadedChannel. The work runs stepwise, with progress at
 * 0.25 after the channel manifest, 0.5 after the scene manifests and 1 at the end.
 */
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	using UnityEngine;
	
	using belmevel;
	using belmevel.Internal;
	
	using eldalio.Operations;
	
	using System;
	using System.Collections;
	using System.Collections.Generic;

	public class ChannelLoadOp : SimpleOperation<IChannelLoadOp>, IChannelLoadOp
	{
		private const float progressWorth_LoadChannelManifest = 0.25f;
		private const float progressWorth_LoadArpManifests = 0.25f;

		IChannelDBEntry channel;
		ILoadedChannel loadedChannel;

		public ChannelLoadOp(IChannelDBEntry toLoad, ISyncUtil syncUtil, IARPAppInfo appInfo)
		{
			channel = toLoad;

			// The argument checks run on the first step of the iterator, not in the constructor.
			curOp = LoadOperation(channel, syncUtil, appInfo);
		}

		public IChannelDBEntry Channel
		{
			get { return channel; }
		}
		/// <summary>
		/// Null until the operation has finished without an error.
		/// </summary>
		public ILoadedChannel LoadedChannel
		{
			get { return loadedChannel; }
		}

		#region Private API

		private IEnumerator LoadOperation(IChannelDBEntry toDownload, ISyncUtil syncUtil, IARPAppInfo appInfo)
		{
			if(toDownload == null)
			{
				throw new ArgumentNullException("toDownload", "No channel config provided to load.");
			}
			if(syncUtil == null)
			{
				throw new ArgumentNullException("syncUtil", "No data bridges provided.");
			}
			if(appInfo == null)
			{
				throw new ArgumentNullException("appInfo", "No app info provided to load.");
			}

			IContentManifest channelManifest = null;
			var sceneIDs = toDownload.SceneIDs;
			
			var cDB = syncUtil.ChannelBridge;
			var sDB = syncUtil.SceneBridge;
			var mDB = syncUtil.ManifestBridge;
			var fDB = syncUtil.ARPFileBridge;
			List<IContentManifest> contentManifests = null;
			
			// Generate manifests for channel config
			{
				// The channel entry is read again from the database, and its ManifestID is used
				// rather than anything else on the passed entry.
				var cEntry = cDB.FindEntry(toDownload.ID);
				if(cEntry == null)
				{
					throw new Exception("Failed to find channel entry: '" + toDownload.ID + "'");
				}
				
				var mEntry = mDB.FindEntry(cEntry.ManifestID);
				if(mEntry == null)
				{
					throw new Exception("Failed to find manifest entry: '" + cEntry.ManifestID + "'");
				}
				
				var fndManifest = ARPAppHelper.GenerateManifest(mEntry, fDB, appInfo);
				if(fndManifest == null)
				{
					throw new Exception("Failed to generate manifest for channel: '" + toDownload.ID + "'");
				}
				
				// A manifest with no content name takes the channel ID, so the channel manifest
				// always has a name.
				if(string.IsNullOrEmpty(fndManifest.ContentName))
				{
					fndManifest.SetContentName(toDownload.ID);
				}
				
				channelManifest = fndManifest;
			}

			curProgress = progressWorth_LoadChannelManifest;
			// Generate manifests for all scene configs
			if(sceneIDs != null)
			{
				// Any scene whose entry, manifest entry or unpacked manifest is missing stops the
				// whole load with an exception; no partial scene list is kept.
				for(int i = 0; i < sceneIDs.Length; i++)
				{
					string curSceneID = sceneIDs[i];
					
					var sEntry = sDB.FindEntry(curSceneID);
					if(sEntry == null)
					{
						throw new Exception("Failed to find scene entry: '" + curSceneID + "'");
					}
					
					var mEntry = mDB.FindEntry(sEntry.ManifestID);
					if(mEntry == null)
					{
						throw new Exception("Failed to find manifest entry: '" + sEntry.ManifestID + "'");
					}
					
					var fndManifest = ARPAppHelper.GenerateManifest(mEntry, fDB, appInfo);
					if(fndManifest == null)
					{
						throw new Exception("Failed to generate manifest for scene: '" + curSceneID + "'");
					}
					
					if(string.IsNullOrEmpty(fndManifest.ContentName))
					{
						fndManifest.SetContentName(curSceneID);
					}
					
					if(contentManifests == null)
					{
						contentManifests = new List<IContentManifest>();
					}
					
					contentManifests.Add(fndManifest);
				}
			}
			
			curProgress = progressWorth_LoadChannelManifest + progressWorth_LoadArpManifests;

			// Load channel manifests
			IContentConfig[] channelContentConfigs = channelManifest.GetAllContentConfigs();
			if(channelContentConfigs != null && channelContentConfigs.Length > 0)
			{
				List<IContentLoadOp> loadOps = new List<IContentLoadOp>();
				for(int i = 0; i < channelContentConfigs.Length; i++)
				{
					IContentConfig curConfig = channelContentConfigs[i];
					// Only ChannelUI content gets a load operation; every other type is logged as
					// a warning and skipped.
					switch(curConfig.Type)
					{
						case ContentType.ChannelUI:
						{
							loadOps.Add(new LoadOp_ChannelUI(curConfig));
							break;
						}
						default:
						{
							Debug.LogWarning("Cannot handle content of type: " + curConfig.Type + " at: " + curConfig.Url);
							break;
						}
					}
				}

				// The load operations run one after another, each advanced one step per frame
				// until done; progress stays at 0.5 while they run.
				for(int i = 0; i < loadOps.Count; i++)
				{
					var curLoadOp = loadOps[i];

					while(!curLoadOp.IsDone)
					{
						curLoadOp.MoveNext();
						yield return false;
					}

					if(!string.IsNullOrEmpty(curLoadOp.Error))
					{
						throw new Exception("Failed to load channel content: ", curLoadOp.Exception);
					}
				}
			}
			
			// Update last loaded time
			if(!cDB.UpdateLastLoadedTime(channel.ID, DateTime.UtcNow))
			{
				throw new Exception("Failed to update last loaded time for channel.");
			}
			
			// Copy updated entry
			channel = cDB.FindEntry(channel.ID);
			
			// The re-read entry carries the new last-loaded time and replaces the one given to the
			// constructor, so Channel reflects the update.
			if(channel == null)
			{
				throw new Exception("Failed to get updated channel entry.");
			}

			// Cache channel info.
			loadedChannel = new LoadedChannel(channel, channelManifest, (contentManifests != null ? contentManifests.ToArray() : new IContentManifest[0]));

			curProgress = 1f;
		}

		#endregion
	}
}
