/*
 * Holds the data describing one downloadable file entry: ID, source URL, item type, version and
 * optional timestamps, size and flags. ARPFileDLOp reads ID, Url, ItemType and LastModifiedTime
 * from it.
 */
namespace belmevel.Internal
{
    using Zenvoro.Content;
    using System;

    public class ARPFileCacheInfo : IARPFileCacheInfo
    {
        /// <summary>
        /// Starts with empty strings, the Unknown type and null optionals, so a fresh instance has
        /// no Url and fails ARPFileDLOp's URL check.
        /// </summary>
        public ARPFileCacheInfo()
        {
            this.ID = string.Empty;
            this.Version = default(IMajMinBuildInfo);
            this.Url = string.Empty;
            this.ItemType = ARPFileDBEntryType.Unknown;
            this.LastModifiedTime = null;
            this.Size = null;
            this.Required = null;
            this.MinRequiredVersion = null;
            this.ExpiryDate = null;
        }

        public string ID { get; set; }
        public IMajMinBuildInfo Version { get; set; }
        public string Url { get; set; }
        public ARPFileDBEntryType ItemType { get; set; }
        public DateTime? LastModifiedTime { get; set; }
        public int? Size { get; set; }
        public bool? Required { get; set; }
        public IMajMinBuildInfo MinRequiredVersion { get; set; }
        public DateTime? ExpiryDate { get; set; }
    }
}
