/*
 * Describes channel and file records from a remote listing. A channel carries its manifest and
 * scenes. A file carries its URL, type, size, requirement flag, minimum version and expiry.
 * Nullable fields allow values that the listing leaves out.
 */
using System;
using UnityEngine;
using Brilarex.Data;
using eldalio.Operations;
using Brilarex.Utils;
using Zenvoro.Content;
using Zenvoro.Content.ARP;
using Zenvoro.Content.Cache;

namespace belmevel.Internal
{
// Item of returned data from pulling belmevel service

	public interface IChannelCacheInfo {
		string ID { get; }

		string Name { get; }

		IMajMinBuildInfo Version { get; }

		DateTime? LastModifiedTime { get; }

		IManifestCacheInfo Manifest { get; }

		ISceneCacheInfo[] Scenes { get; }
	}

	public interface IARPFileCacheInfo {
		string ID { get; }

		IMajMinBuildInfo Version { get; }

		string Url { get; }

		ARPFileDBEntryType ItemType { get; }

		DateTime? LastModifiedTime { get; }

		int? Size { get; }

		bool? Required { get; }

		IMajMinBuildInfo MinRequiredVersion { get; }

		DateTime? ExpiryDate { get; }
	}
}
