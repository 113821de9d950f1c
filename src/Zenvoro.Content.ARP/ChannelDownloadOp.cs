/*
 * Downloads a channel and its scenes as one stepwise operation: the channel manifest first, then
 * each scene manifest in order, each through a ManifestDownloadOp driven by hand. After each
 * download succeeds, it writes a matching entry into the channel or scene database of the given
 * ISyncUtil. It also raises the started, downloaded or failed event for that element. Progress
 * gives the first half to the channel manifest and splits the second half evenly across the
 * scenes.
 */
using belmevel;
using belmevel.Internal;

using eldalio.Operations;

using System;
using System.Collections;

namespace Zenvoro.Content.ARP
{
	public class ChannelDownloadOp : SimpleOperation<IChannelDownloadOp>, IChannelDownloadOp
	{
		private const float progressWorth_DlChannelConfig = 0.25f;
		private const float progressWorth_DlArps = 0.25f;
		private const float progressWorth_UnpackChannelConfig = 0.25f;
		private const float progressWorth_UnpackArps = 0.25f;

		IChannelCacheInfo channelInfo;
		ISyncUtil syncUtil;

		public ChannelDownloadOp(IChannelCacheInfo toDownload, ISyncUtil syncUtil)
		{
			channelInfo = toDownload;
			this.syncUtil = syncUtil;

			// Only creates the iterator; the null checks and all downloading run on the first and
			// later steps of the operation, so bad arguments surface then, not here.
			curOp = DownloadOperation();
		}


		/// <summary>
		/// Backing delegates for the six public events; each Raise method below invokes its
		/// delegate only when a handler is attached.
		/// </summary>
		private ChannelDownloadStarted channelDownloadStarted;
		private ChannelDownloaded channelDownloaded;
		private ChannelDownloadFailed channelDownloadFailed;
		private ElementDownloadStarted elementDownloadStarted;
		private ElementDownloaded elementDownloaded;
		private ElementDownloadFailed elementDownloadFailed;

		// Events
		public event ChannelDownloadStarted ChannelDownloadStartedEvent
		{
			add { channelDownloadStarted += value; }
			remove { channelDownloadStarted -= value; }
		}
		public event ChannelDownloaded ChannelDownloadedEvent
		{
			add { channelDownloaded += value; }
			remove { channelDownloaded -= value; }
		}
		public event ChannelDownloadFailed ChannelDownloadFailedEvent
		{
			add { channelDownloadFailed += value; }
			remove { channelDownloadFailed -= value; }
		}

		public event ElementDownloadStarted ElementDownloadStartedEvent
		{
			add { elementDownloadStarted += value; }
			remove { elementDownloadStarted -= value; }
		}
		public event ElementDownloaded ElementDownloadedEvent
		{
			add { elementDownloaded += value; }
			remove { elementDownloaded -= value; }
		}
		public event ElementDownloadFailed ElementDownloadFailedEvent
		{
			add { elementDownloadFailed += value; }
			remove { elementDownloadFailed -= value; }
		}

		public IChannelCacheInfo ChannelInfo
		{
			get{ return channelInfo; }
		}

		#region Private API

		private IEnumerator DownloadOperation()
		{
			if(channelInfo == null)
			{
				throw new Exception("No channel provided to download.");
			}

			if(syncUtil == null)
			{
				throw new Exception("No data bridges provided for download.");
			}

			IChannelDB cDB = syncUtil.ChannelBridge;
			ISceneDB sDB = syncUtil.SceneBridge;
			ISceneCacheInfo[] scenesToDl = channelInfo.Scenes;

			// The channel manifest's own progress, 0 to 1, is scaled into the half of the
			// operation that follows baseProgress.
			float baseProgress = curProgress;
			float progStep = 0.5f;
			// Download the manifest for the channel
			{
				ManifestDownloadOp dlOp = new ManifestDownloadOp(channelInfo.Manifest, syncUtil);
				RaiseChannelDownloadStartedEvent(this, channelInfo);

				while(dlOp.MoveNext())
				{
					curProgress = baseProgress + dlOp.Progress * progStep;
					yield return false;
				}

				// On failure the failed event is raised before the throw, and no channel entry is
				// saved.
				if(dlOp.Exception != null)
				{
					RaiseChannelDownloadFailedEvent(this, channelInfo, dlOp.Error);
					throw new Exception("Channel download failed.", dlOp.Exception);
				}

				var cEntry = new ChannelDBEntry();
				cEntry.ID = channelInfo.ID;
				cEntry.ManifestID = channelInfo.Manifest.ID;
				cEntry.Name = channelInfo.Name;
				cEntry.Version = channelInfo.Version;
				cEntry.LastModified = channelInfo.LastModifiedTime;
				// Only non-null scenes are recorded; if none remain, SceneIDs is not set.
				if(scenesToDl != null)
				{
					var fndSceneIDs = new System.Collections.Generic.List<string>();
					for(int i = 0; i < scenesToDl.Length; i++)
					{
						if(scenesToDl[i] != null)
						{
							fndSceneIDs.Add(scenesToDl[i].ID);
						}
					}
					if(fndSceneIDs.Count > 0)
					{
						cEntry.SceneIDs = fndSceneIDs.ToArray();
					}
				}

				// Carries the stored last-loaded time over to the new entry, which would otherwise
				// be saved without it.
				var prevEntry = cDB.FindEntry(cEntry.ID);
				if(prevEntry != null)
				{
					cEntry.LastLoadedTime = prevEntry.LastLoadedTime;
				}

				cDB.Save(cEntry);
				// The status passed is 1 when the manifest download reports an update, else 0.
				RaiseChannelDownloadedEvent(this, channelInfo, (dlOp.Updated ? 1 : 0));
			}

			curProgress = 0.5f;

			if(scenesToDl != null && scenesToDl.Length > 0)
			{
				float baseSceneProgress = curProgress;
				float totalSceneProgStep = 0.5f;

				// Each scene gets an equal slice of the second half: with 4 scenes the slice is
				// 0.125, so scene index 2 starts at 0.75 and reads 0.8125 when its download is
				// half done.
				float sceneProgStep = totalSceneProgStep / scenesToDl.Length;
				
				for(int i = 0; i < scenesToDl.Length; i++)
				{
					float curBaseSceneProgress = baseSceneProgress + i * sceneProgStep;

					ISceneCacheInfo curScene = scenesToDl[i];
					if(curScene == null)
					{
						throw new Exception("Failed to find scene at index: " + i + ".");
					}

					ManifestDownloadOp dlOp = new ManifestDownloadOp(curScene.Manifest, syncUtil);
					RaiseElementDownloadStartedEvent(this, curScene);
					while(dlOp.MoveNext())
					{
						curProgress = curBaseSceneProgress + dlOp.Progress * sceneProgStep;
						yield return false;
					}

					// A failing scene stops the operation, and scenes saved before it stay saved.
					if(dlOp.Exception != null)
					{
						RaiseElementDownloadFailedEvent(this, curScene, dlOp.Error);
						throw new Exception("Scene download failed.", dlOp.Exception);
					}

					// Pins progress to the end of this scene's slice, whatever progress the
					// download last reported.
					curProgress = curBaseSceneProgress + 1f * sceneProgStep;

					var sEntry = new SceneDBEntry();
					sEntry.ID = curScene.ID;
					sEntry.ManifestID = curScene.Manifest.ID;
					sEntry.Name = curScene.Name;
					sEntry.Version = curScene.Version;
					sEntry.LastModified = curScene.LastModifiedTime;

					sDB.Save(sEntry);
					RaiseElementDownloadedEvent(this, curScene, (dlOp.Updated ? 1 : 0));
				}
			}

			// Reached only when every download succeeded; with no scenes, progress goes from 0.5
			// straight to 1.
			curProgress = 1f;
		}

		private void RaiseChannelDownloadStartedEvent(IChannelDownloadOp op, IChannelCacheInfo channel)
		{
			if(channelDownloadStarted != null) { channelDownloadStarted(op, channel); }
		}
		private void RaiseChannelDownloadedEvent(IChannelDownloadOp op, IChannelCacheInfo channel, int dlStatus)
		{
			if(channelDownloaded != null) { channelDownloaded(op, channel, dlStatus); }
		}
		private void RaiseChannelDownloadFailedEvent(IChannelDownloadOp op, IChannelCacheInfo channel, string error)
		{
			if(channelDownloadFailed != null) { channelDownloadFailed(op, channel, error); }
		}

		private void RaiseElementDownloadStartedEvent(IChannelDownloadOp op, ISceneCacheInfo element)
		{
			if(elementDownloadStarted != null) { elementDownloadStarted(op, element); }
		}
		private void RaiseElementDownloadedEvent(IChannelDownloadOp op, ISceneCacheInfo element, int dlStatus)
		{
			if(elementDownloaded != null) { elementDownloaded(op, element, dlStatus); }
		}
		private void RaiseElementDownloadFailedEvent(IChannelDownloadOp op, ISceneCacheInfo element, string error)
		{
			if(elementDownloadFailed != null) { elementDownloadFailed(op, element, error); }
		}

		#endregion
	}
}
