/*
 * Stores gallery items as JSON-text records in a FileSystemDataBridge under RootDir/gallery, and
 * raises an event after each save or removal. Save copies the item's file into the item's data
 * directory and points the record at that copy. Remove can delete the recorded file. Bulk removals
 * choose items by predicate and then call Remove for each one, so every removed item raises
 * ItemRemovedEvent.
 */
namespace belmevel.Internal
{
    using Brilarex.Data;
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Implementation of IGalleryDB. An item keeps its own copy of its file in the item's data folder, and its
    /// record holds the path of that copy.
    /// </summary>
    public class GalleryDB : IGalleryDB
    {
        /// <summary>
        /// Built on first use of DB. Its string handlers and root folder are set before it is first
        /// returned.
        /// </summary>
        private FileSystemDataBridge<IGalleryItem, GalleryItem> cachedDB;

        public GalleryDB(string rootDir)
        {
            this.RootDir = rootDir;
        }

        public event IGalleryItemDelegate ItemSavedEvent;

        public event IGalleryItemIDDelegate ItemRemovedEvent;

        private FileSystemDataBridge<IGalleryItem, GalleryItem> DB
        {
            get
            {
                if (this.cachedDB == null)
                {
                    this.cachedDB = new FileSystemDataBridge<IGalleryItem, GalleryItem>();
                    this.cachedDB.SetLoadFromCacheStringHandler(this.GalleryItemFromString);
                    this.cachedDB.SetWriteToCacheStringHandler(this.GalleryItemToString);
                    // For example, RootDir "/tmp/data" gives "/tmp/data/gallery".
                    this.cachedDB.DataBaseRootDir = string.Format("{0}/{1}", this.RootDir, "gallery");
                }

                return this.cachedDB;
            }
        }

        public string RootDir { get; private set; }

        /// <summary>
        /// A linear scan for the latest CacheTime. On a tie the item earlier in All() wins, and an
        /// empty gallery gives null.
        /// </summary>
        public IGalleryItem GetMostRecent()
        {
            IGalleryItem[] items = this.All();
            if (items.Length == 0)
            {
                return null;
            }

            IGalleryItem answer = items[0];
            for (int i = 1; i < items.Length; i++)
            {
                if (items[i].CacheTime > answer.CacheTime)
                {
                    answer = items[i];
                }
            }

            return answer;
        }

        public IGalleryItem FindGalleryItem(string id)
        {
            return this.DB.GetData(id);
        }

        public IGalleryItem[] FindGalleryItems(string forCollection)
        {
            return this.All(this.CollectionMatch(forCollection));
        }

        public IGalleryItem[] All()
        {
            return this.DB.GetCachedData();
        }

        public IGalleryItem[] All(Predicate<IGalleryItem> match)
        {
            return this.DB.GetCachedData(match);
        }

        /// <summary>
        /// Saves the item with its own copy of its file; an item without a cache time gets the current time.
        /// False when the file doesn't exist.
        /// </summary>
        public bool Save(IGalleryItem item)
        {
            // Null items and items without an ID are rejected before anything is written.
            if (item == null || string.IsNullOrEmpty(item.ID))
            {
                return false;
            }

            // Works on a new GalleryItem built from the item, and the CacheTime and Path changes
            // below are made to that object.
            GalleryItem toSave = new GalleryItem(item);
            if (toSave.CacheTime == default(DateTime))
            {
                toSave.CacheTime = DateTime.UtcNow;
            }

            // The copy's path is the item's data directory plus the source file's name. When the
            // source already is that path, as when re-saving a stored item, no copy is made. If
            // the copy fails, Save returns false and no record is written.
            string copy = Path.Combine(this.DB.GetDataDirectory(toSave.ID), Path.GetFileName(toSave.Path) ?? string.Empty);
            if (toSave.Path != copy && !this.DB.SetFiles(toSave.ID, string.Empty, true, toSave.Path))
            {
                return false;
            }

            // The record always stores the copy's path, not the caller's source path.
            toSave.Path = copy;
            this.DB.Set(toSave.ID, toSave);

            if (this.ItemSavedEvent != null)
            {
                this.ItemSavedEvent(toSave);
            }

            return true;
        }

        /// <summary>
        /// Returns false for an unknown ID. With destroyFile, it deletes the file at the recorded
        /// path (the copy made by Save), and only if that file exists.
        /// </summary>
        public bool Remove(string id, bool destroyFile = false)
        {
            if (!this.DB.HasID(id))
            {
                return false;
            }

            if (destroyFile)
            {
                GalleryItem item = this.DB.GetData(id);
                if (item != null && !string.IsNullOrEmpty(item.Path) && File.Exists(item.Path))
                {
                    File.Delete(item.Path);
                }
            }

            // The record is dropped before the event is raised, so handlers no longer find it.
            this.DB.DropID(id);

            if (this.ItemRemovedEvent != null)
            {
                this.ItemRemovedEvent(id);
            }

            return true;
        }

        public int RemoveAll(bool destroyFiles = false)
        {
            return this.PerformRemoveItems(this.All(), destroyFiles);
        }

        public int RemoveAllUntrackedItems()
        {
            // Removes items that belong to no collection and keeps their files.
            return this.RemoveAllItems(this.CollectionMatch(null));
        }

        public int RemoveAllForCollection(string collection, bool destroyFiles = false)
        {
            return this.RemoveAllItems(this.CollectionMatch(collection), destroyFiles);
        }

        public int RemoveAllItems(Predicate<IGalleryItem> match, bool destroyFiles = false)
        {
            // A null predicate removes nothing and returns 0.
            if (match != null)
            {
                return this.PerformRemoveItems(this.All(match), destroyFiles);
            }

            return 0;
        }

        public string GenerateUnusedID()
        {
            string id;
            do
            {
                // The "N" format gives 32 hex digits with no hyphens. The loop draws again
                // whenever the ID is already taken.
                id = Guid.NewGuid().ToString("N");
            }
            while (this.DB.HasID(id));

            return id;
        }

        /// <summary>
        /// Matches the items of a collection; a null or empty collection matches the items that belong to none.
        /// </summary>
        private Predicate<IGalleryItem> CollectionMatch(string collection)
        {
            if (string.IsNullOrEmpty(collection))
            {
                // Null and empty collection names are treated alike.
                return (i) => string.IsNullOrEmpty(i.Collection);
            }

            // An exact, case-sensitive comparison.
            return (i) => i.Collection == collection;
        }

        private string GalleryItemToString(IGalleryItem item)
        {
            GalleryItem galleryItem = item as GalleryItem;
            if (galleryItem == null && item != null)
            {
                galleryItem = new GalleryItem(item);
            }

            // Null becomes an empty string, and other IGalleryItem types are converted to a
            // GalleryItem first.
            return (galleryItem == null) ? string.Empty : galleryItem.ToJSON().Print(false);
        }

        private GalleryItem GalleryItemFromString(string str)
        {
            return GalleryItem.FromJSON(new JSONObject(str, -2, false, false));
        }

        private int PerformRemoveItems(IGalleryItem[] items, bool destroyFiles)
        {
            int nRemoved = 0;

            for (int i = 0; i < items.Length; i++)
            {
                // Counts only the removals that succeed, and skips null entries.
                if (items[i] != null && this.Remove(items[i].ID, destroyFiles))
                {
                    nRemoved++;
                }
            }

            return nRemoved;
        }
    }
}
