/*
 * Groups a loaded channel: its database entry, its own manifest, and a deduplicated list of
 * content manifests. The content manifests are listed by name in insertion order, and a manifest
 * can be looked up by content name. Null manifests are skipped on add. SetContentManifests
 * replaces the whole list, and the constructor calls it after the entry and channel manifest are
 * set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenvoro.Content
{
	public class LoadedChannel : ILoadedChannel
	{
		public IContentManifest ChannelManifest;
		public belmevel.Internal.IChannelDBEntry ChannelEntry { get; private set; }
		public LoadedChannel (belmevel.Internal.IChannelDBEntry channel, IContentManifest channelManifest, params IContentManifest[] manifests)
		{
			SetChannelEntry( channel );
			SetChannelManifest( channelManifest );
			SetContentManifests( manifests );
		}
		
		IContentManifest ILoadedChannel.ChannelManifest
		{
			get
			{
				return ChannelManifest;
			}
		}
		
		string[] ILoadedChannel.ARPNames
		{
			get
			{
				// Names come out in the order the manifests were added.
				return contentManifests.Select( (IContentManifest m) => m.ContentName ).ToArray();
			}
		}
		
		/// <summary>
		/// The first manifest whose ContentName matches, or null if none does.
		/// </summary>
		public IContentManifest ManifestForARP (string arpName)
		{
			return contentManifests.FirstOrDefault( (IContentManifest m) => m.ContentName == arpName );
		}
		
		public string ChannelName
		{
			// Empty rather than null when there is no channel manifest.
			get{ return ChannelManifest == null ? String.Empty : ChannelManifest.ContentName; }
		}
		
		public void SetChannelEntry (belmevel.Internal.IChannelDBEntry channel)
		{
			ChannelEntry = channel;
		}
		
		public void SetChannelManifest (IContentManifest channelManifest)
		{
			ChannelManifest = channelManifest;
		}
		
		/// <summary>
		/// This initializer runs before the constructor body, so SetContentManifests finds a list
		/// ready to clear.
		/// </summary>
		List<IContentManifest> contentManifests = new List<IContentManifest>();
		public void AddContentManifest (IContentManifest man)
		{
			if (man == null)
				return;
			
			// Contains uses the manifest's equality, so adding the same manifest twice keeps one
			// entry.
			if (!contentManifests.Contains( man ))
			{
				contentManifests.Add( man );
			}
		}
		
		public void SetContentManifests (params IContentManifest[] manifests)
		{
			contentManifests.Clear();
			
			if (manifests != null)
			{
				for (int i = 0; i < manifests.Length; ++i)
				{
					AddContentManifest( manifests[i] );
				}
			}
		}
	}
}
