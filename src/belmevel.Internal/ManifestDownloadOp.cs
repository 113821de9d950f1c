/*
 * Downloads every file listed in a manifest one after another and then saves a manifest record
 * with the file IDs. Each file runs as an ARPFileDLOp stepped inside this operation's own
 * iterator, with its progress scaled into an equal share of the total. Any file failure stops the
 * loop before the manifest record is saved.
 */
namespace belmevel.Internal
{
    using eldalio.Operations;
    using Zenvoro.Content.Cache;
    using System;
    using System.Collections;
    using System.Linq;

    public partial class ManifestDownloadOp : SimpleOperation<IManifestDownloadOp>, IManifestDownloadOp
    {
        private IManifestCacheInfo manInfo;
        private ISyncUtil syncUtil;

        public ManifestDownloadOp(IManifestCacheInfo toDownload, ISyncUtil syncUtil)
        {
            this.manInfo = toDownload;
            this.syncUtil = syncUtil;
            this.Updated = false;

            // Only builds the iterator; the null checks throw on the first step, not here.
            this.curOp = this.DownloadOperation();
        }

        public IManifestCacheInfo ManifestInfo
        {
            get { return this.manInfo; }
        }

        public bool Updated { get; private set; }

        private IEnumerator DownloadOperation()
        {
            if (this.manInfo == null)
            {
                throw new Exception("No manifest provided to download.");
            }
            else if (this.syncUtil == null)
            {
                throw new Exception("No data bridges provided for download.");
            }

            IARPFileDB fDB = this.syncUtil.ARPFileBridge;
            IManifestDB mDB = this.syncUtil.ManifestBridge;
            IARPFileCacheInfo[] fileInfos = this.manInfo.Files;

            if (fileInfos != null)
            {
                float baseProgress = 0;
                // Each file gets an equal progress share; with 4 files progStep is 0.25, so file
                // index 2 at half progress reports 0.5 + 0.125 = 0.625. An empty array skips the
                // loop and goes straight to saving.
                float progStep = 1f / fileInfos.Length;

                for (int i = 0; i < fileInfos.Length; i++)
                {
                    float startProgress = baseProgress + (i * progStep);
                    var curFile = fileInfos[i];
                    if (curFile == null)
                    {
                        throw new Exception("Cannot download null file at index " + i + ".");
                    }

                    // Override manifests accept a download only if the path holds a manifest.xml;
                    // other manifests use the check from GetDefaultValidityCBForFileInfo.
                    var dlOp = new ARPFileDLOp(curFile.ID, curFile, fDB,
                        (this.manInfo.IsOverride.HasValue && this.manInfo.IsOverride.Value) ?
                        new Func<string, Zenvoro.Content.Cache.IDownloadCacheEntry, bool>((path, entry) =>
                        {
                            //Wants manifest to be present
                            return System.IO.File.Exists(path + "/manifest.xml");
                        }) :
                        this.GetDefaultValidityCBForFileInfo(curFile));

                    // Steps the child operation directly, yielding between its steps so its
                    // progress feeds this one.
                    while (dlOp.MoveNext())
                    {
                        this.curProgress = startProgress + (progStep * dlOp.Progress);
                        yield return false;
                    }

                    if (dlOp.Exception != null)
                    {
                        throw new Exception("File download failed.", dlOp.Exception);
                    }

                    // Updated becomes true if any single file was refreshed.
                    if (dlOp.Updated)
                    {
                        this.Updated = true;
                    }

                    this.curProgress = startProgress + progStep;
                }
            }

            ManifestDBEntry mEntry = new ManifestDBEntry();
            mEntry.ID = this.manInfo.ID;
            // A null IsOverride is stored as false, and a null file list stores null FileIDs
            // rather than an empty array.
            mEntry.IsOverride = this.manInfo.IsOverride.HasValue && this.manInfo.IsOverride.Value;
            mEntry.LastModified = this.manInfo.LastModifiedTime;
            mEntry.Version = this.manInfo.Version;
            mEntry.FileIDs = fileInfos == null ? null : (from f in fileInfos
                              select f.ID).ToArray();

            if (!mDB.Save(mEntry))
            {
                throw new Exception("Failed to save manifest.");
            }

            this.curProgress = 1;
        }
    }
}
