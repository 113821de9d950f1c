/*
 * Declares hooks that run on an unpacked download directory: one checks that it is valid, and one
 * returns follow-up work.
 */
using eldalio.Operations;
using Zenvoro.Content.Cache;

namespace Zenvoro.Content.Cache {
	public delegate ISimpleOp PostUnpackLogicDelegate(string unpackedDirectory, IDownloadCacheEntry forEntry, ProgressDelegate progressCB);

	public delegate bool UnpackValidityDelegate(string unpackedDirectory, IDownloadCacheEntry forEntry);
}
