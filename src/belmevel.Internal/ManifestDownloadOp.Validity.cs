namespace belmevel.Internal
{
    using System;
    using System.IO;
    using Zenvoro.Content.Cache;

    public partial class ManifestDownloadOp
    {
        // The check of a downloaded file of a manifest that is not an override:
        // a zip must unpack into a folder that holds something, any other file must be there.
        private Func<string, IDownloadCacheEntry, bool> GetDefaultValidityCBForFileInfo(IARPFileCacheInfo fileInfo)
        {
            if (fileInfo.ItemType == ARPFileDBEntryType.Zip)
            {
                // An existing but empty folder fails, so a zip that unpacked nothing counts as
                // invalid.
                return (path, entry) => Directory.Exists(path) && Directory.GetFileSystemEntries(path).Length > 0;
            }
            return (path, entry) => File.Exists(path);
        }
    }
}
