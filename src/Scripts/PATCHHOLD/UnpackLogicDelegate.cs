using eldalio.Operations;
using Ionic.Zlib;
using Zenvoro.Content.Cache;
using Zenvoro.Content.Core;

namespace Zenvoro.Content.Cache {
	public delegate ISimpleOp PostUnpackLogicDelegate(string unpackedDirectory, IDownloadCacheEntry forEntry, ProgressDelegate progressCB);

	public delegate bool UnpackValidityDelegate(string unpackedDirectory, IDownloadCacheEntry forEntry);
}
