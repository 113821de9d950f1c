/*
 * Unloads a loaded channel. If it has a channel manifest, the channel UI is unloaded through the
 * shared ARPCoherentControllerManager. The operation then waits, one step per frame, until Unity
 * finishes unloading unused assets.
 */
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	using belmevel;
	using belmevel.Internal;
	
	using eldalio.Operations;
	using System;
	using System.Collections;

	public class ChannelUnloadOp : SimpleOperation<IChannelUnloadOp>, IChannelUnloadOp
	{
		ILoadedChannel loadedChannel;
		
		public ChannelUnloadOp(ILoadedChannel toUnload)
		{
			loadedChannel = toUnload;
			// Channel is captured here, so it can be read even when nothing was given; the null
			// check itself runs on the first step.
			Channel = (loadedChannel != null ? loadedChannel.ChannelEntry : null);

			curOp = UnloadOperation();
		}

		public IChannelDBEntry Channel
		{
			get;
			private set;
		}

		#region Private API

		private IEnumerator UnloadOperation()
		{
			if(loadedChannel == null)
			{
				throw new Exception("Nothing provided to unload.");
			}

			IContentManifest channelManifest = loadedChannel.ChannelManifest;
			
			// Unload channel manifest content
			if(channelManifest != null)
			{
				Debug.LogError ("UNLOAD CHANNEL UI");
				ARPCoherentControllerManager.SharedInstance.UnloadChannelUI();
			}
			
			// Clean up any unloaded assets
			{
				var resUnload = Resources.UnloadUnusedAssets();
				while(!resUnload.isDone)
				{
					yield return false;
				}
			}
		}

		#endregion
	}
}
