/*
 * Downloads one file entry through the shared download cache and records the result in a file
 * database. The constructor only builds the PerformDownload iterator, so the checks, the
 * up-to-date test and the download all run as the operation is stepped, with progress copied from
 * the cache entry on each step. GenerateZipMap configures the request: zip items get an unpack
 * folder, a validity check and a save step, and other items are checked and saved in place, both
 * through SaveDownloadedFiles writing an entry to FileBridge. Skipped and Updated report the
 * outcome once stepping finishes.
 */
namespace belmevel.Internal
{
    using eldalio.Operations;
    using Zenvoro.Content.ARP;
    using Zenvoro.Content.Cache;
    using System;
    using System.Collections;

    public class ARPFileDLOp : SimpleOperation<IARPFileDLOp>, IARPFileDLOp
    {
        /// <summary>
        /// Optional check on a downloaded path and its cache entry; when null every download is
        /// accepted.
        /// </summary>
        private Func<string, Zenvoro.Content.Cache.IDownloadCacheEntry, bool> dlValidityCB;

        /// <summary>
        /// Takes the file ID from cacheInfo; a null cacheInfo gives a null ID, which fails the
        /// first check in PerformDownload.
        /// </summary>
        public ARPFileDLOp(IARPFileCacheInfo cacheInfo, IARPFileDB fileBridge)
            : this(cacheInfo != null ? cacheInfo.ID : null, cacheInfo, fileBridge)
        {

        }

        public ARPFileDLOp(string fileID, IARPFileCacheInfo cacheInfo, IARPFileDB fileBridge)
            : this(fileID, cacheInfo, fileBridge, null)
        {

        }

        public ARPFileDLOp(string fileID, IARPFileCacheInfo cacheInfo, IARPFileDB fileBridge, Func<string, Zenvoro.Content.Cache.IDownloadCacheEntry, bool> dlValidityCB)
        {
            this.FileID = fileID;
            this.FileBridge = fileBridge;
            this.CacheInfo = cacheInfo;
            this.dlValidityCB = dlValidityCB;
            this.Skipped = false;
			this.Updated = false;

            // PerformDownload is an iterator, so none of its checks run here; a missing ID, bridge
            // or URL only throws on the first step.
            this.curOp = this.PerformDownload();
        }

        public string FileID { get; private set; }
        public IARPFileDB FileBridge { get; private set; }
        public IARPFileCacheInfo CacheInfo { get; private set; }
        public bool Skipped { get; private set; }

        public bool Updated { get; private set; }

        private IEnumerator PerformDownload()
        {
            if (string.IsNullOrEmpty(this.FileID))
            {
                throw new Exception("No page id provided");
            }
            else if (this.FileBridge == null)
            {
                throw new Exception("No file bridge provided");
            }
            else if (this.CacheInfo == null)
            {
                throw new Exception("No query data provided");
            }
            else if (string.IsNullOrEmpty(this.CacheInfo.Url))
            {
                throw new Exception("No query data provided");
            }
            else if (!this.RequiresDownload())
            {
                // An up-to-date local copy ends the operation at once with Skipped set and Updated
                // left false.
                this.Skipped = true;
                yield break;
            }

            // The request map from GenerateZipMap carries the post-download logic that validates
            // and saves the files.
            IDownloadCacheEntry dlOp = DownloadCacheManager.SharedInstance.DownloadUrl(this.GenerateZipMap());

            while (!dlOp.IsDone)
            {
                this.curProgress = dlOp.Progress;
                yield return false;
            }

            // Wraps the cache error with the file ID so the failure names the file that caused it.
            if (dlOp.Exception != null)
                throw new Exception("Failed to download: " + this.FileID, dlOp.Exception);

            // Updated mirrors the cache entry's UpdatedCache flag, which also decides whether the
            // non-zip save step runs.
            this.Updated = dlOp.UpdatedCache;
        }

        /// <summary>
        /// Returns true when there are no stored files for the ID, when the server gave no modified
        /// time, or when FileBridge says the stored time is not up to date with it; files present
        /// plus a server time the bridge accepts as current returns false and the download is
        /// skipped.
        /// </summary>
        private bool RequiresDownload()
        {
            //We don't have any probably associated files!
            if (!this.FileBridge.HasFiles(this.FileID))
            {
                return true;
            }
            else if (!this.CacheInfo.LastModifiedTime.HasValue)
            {
                return true;
            }
            //Is current date different from server date?
            else if (!this.FileBridge.LastModifiedTimeIsUpToDate(this.FileID, this.CacheInfo.LastModifiedTime.Value))
            {
                return true;
            }

            return false;
        }

        private IDownloadCacheInstructionMap GenerateZipMap()
        {
            DownloadCacheInstructionMap dlMap = new DownloadCacheInstructionMap();
            dlMap.RemoveFromCacheIfFail = true;
            dlMap.RemoveFromCacheAfterComplete = true;
            dlMap.URL = this.CacheInfo.Url;

            dlMap.PrepareDownloadLogic = ARPDownloadHelper.DownloadPreparationLogic;

            if (this.CacheInfo.ItemType == ARPFileDBEntryType.Zip)
            {
                // Zip items are unpacked under the temporary cache path, checked with
                // CheckUnpackedDirectoryIsValid, and handed to PostUnpackLogic, which saves the
                // unpacked directory.
                dlMap.PostDownloadCB = PostCacheUnzipOp.GeneratePostDownloadLogicFactoryFunc(
                    UnityEngine.Application.temporaryCachePath + "/tmp/arpunpack",
                    CheckUnpackedDirectoryIsValid,
                    (string unpackedDirectory, IDownloadCacheEntry forEntry, ProgressDelegate progressCB) =>
                    {
                        return new SimpleOperation(this.PostUnpackLogic(unpackedDirectory, forEntry, progressCB));
                    }, true);
            }
            else
            {
                //Tries to detect if the entry is out of date and downloads it as is if valid
                dlMap.PostDownloadCB = (IDownloadCacheEntry forEntry, ProgressDelegate progressCB) =>
                {
                    // When the cache entry was not updated there is nothing new to check or save,
                    // so no post-download operation is returned.
                    if (!forEntry.UpdatedCache)
                    {
                        return null;
                    }

                    return new SimpleOperation(this.PostNormalDownloadLogic(forEntry, progressCB));
                };
            }

            // Cases for the virtual entry: no stored files gives an entry with a null time; stored
            // files with a time give an entry carrying that time; stored files without a time give
            // no virtual entry.
            bool hasAssociatedFiles = this.FileBridge.HasFiles(this.FileID);
            DateTime? lastModified = (hasAssociatedFiles ? this.FileBridge.GetLastModifiedTimeUTC(this.FileID) : default(DateTime?));

            //If we need to update the virtual cache entry, lets do that now
            if (!hasAssociatedFiles || lastModified.HasValue)
            {
                dlMap.VirtualEntry = FileCacheEntry.CreateFinishedEntry(dlMap.URL, "VirtualEntryPath", lastModified);
            }

            return dlMap;
        }

        private bool CheckUnpackedDirectoryIsValid(string unpackedDirectory, IDownloadCacheEntry forEntry)
        {
            return this.CheckDownloadedFilesAreValid(unpackedDirectory, forEntry);
        }

        private bool CheckDownloadedFilesAreValid(string filepath, IDownloadCacheEntry forEntry)
        {
            return this.dlValidityCB == null || this.dlValidityCB(filepath, forEntry);
        }

        private IEnumerator PostUnpackLogic(string unpackedDirectory, IDownloadCacheEntry forEntry, ProgressDelegate progressCB)
        {
            //Is valid, save it!
            this.SaveDownloadedFiles(unpackedDirectory, forEntry);
            yield break;
        }

        private IEnumerator PostNormalDownloadLogic(IDownloadCacheEntry entry, ProgressDelegate progressCB)
        {
            // Reports 0 and then 1 around the check and save, since both happen in one step with
            // no yield between them.
            progressCB(0);
            if (!this.CheckDownloadedFilesAreValid(entry.FullFilePath, entry))
            {
                throw new Exception("Invalid file downloaded.");
            }

            this.SaveDownloadedFiles(entry.FullFilePath, entry);

            progressCB(1);
            yield break;
        }

        /// <summary>
        /// Records the ID, path and item type, copying the cache time as the last-modified value or
        /// null when the cache has none; a false return from Save becomes an exception naming the
        /// file.
        /// </summary>
        private void SaveDownloadedFiles(string atFilepath, IDownloadCacheEntry forEntry)
        {
            ARPFileDBEntry fEntry = new ARPFileDBEntry();
            fEntry.ID = this.FileID;
            fEntry.Path = atFilepath;
            fEntry.ItemType = this.CacheInfo.ItemType;

            if (forEntry.CacheTime != null)
                fEntry.LastModified = forEntry.CacheTime.Value;
            else
                fEntry.LastModified = null;

            if (!this.FileBridge.Save(fEntry, true, false))
            {
                throw new Exception("Failed to migrate unpacked files for: " + this.FileID);
            }
        }
    }
}
