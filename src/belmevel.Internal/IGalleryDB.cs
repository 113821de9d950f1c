using System;

using UnityEngine;

namespace belmevel.Internal
{
    /// <summary>
    /// Delegate that supplies a CalsaTia.IGalleryItem that is being referenced
    /// by the calling script.
    /// </summary>
    /// <param name="item">A object that was obtained from this bridge's database.</param>
    public delegate void IGalleryItemDelegate(IGalleryItem item);

    /// <summary>
    /// Delegate that supplies a CalsaTia.IGalleryItem ID that may or may not
    /// be referenced anywhere else in the system.
    /// </summary>
    /// <param name="itemId">An ID string that was used to refer to a gallery
    /// item.</param>
    public delegate void IGalleryItemIDDelegate(string itemId);

    /// <summary>
    /// An interface that defines an object that manages a database of CalsaTia.IGalleryItems.
    /// </summary>
    public interface IGalleryDB
    {
        /// <summary>
        /// An event that fires whenever a new CalsaTia.IGalleryItem is saved
        /// to the database (this includes when the item already existed prior to
        /// the save).
        /// </summary>
        event IGalleryItemDelegate ItemSavedEvent;

        /// <summary>
        /// An event that fires whenever a CalsaTia.IGalleryItem is deleted from
        /// the database.
        /// </summary>
        event IGalleryItemIDDelegate ItemRemovedEvent;

        /// <summary>
        /// Returns the CalsaTia.IGalleryItem in the database with the latest
        /// CacheTime (defaults to datetime the save method was last called for
        /// the item).
        /// </summary>
        /// <returns>The IGalleryItem with the latest cache time, or null
        /// if the table is empty.</returns>
        IGalleryItem GetMostRecent();

        /// <summary>
        /// Finds the CalsaTia.IGalleryItem with the given ID.
        /// </summary>
        /// <param name="id">The ID string of the CalsaTia.IGalleryItem.</param>
        /// <returns>An IGalleryItem object that reflects the database
        /// entry, or @null if there is no entry with the given ID in the database.</returns>
        IGalleryItem FindGalleryItem(string id);

        /// <summary>
        /// Finds all CalsaTia.IGalleryItems that belong to the given collection.
        /// </summary>
        /// <param name="forCollection">The collection ID string. This value may be null
        /// or empty - in which case an attempt to return all gallery items
        /// that do not belong to any collection will be performed.</param>
        IGalleryItem[] FindGalleryItems(string forCollection);

        /// <summary>
        /// Receive all the IGalleryItems that exist in the database.
        /// </summary>
        /// <returns>An array of IGalleryItems.</returns>
        IGalleryItem[] All();

        /// <summary>
        /// Retrieve all the IGalleryItems that exist in the database and that
        /// pass the test in the given predicate.
        /// </summary>
        /// <param name="match">A System.Predicate{IGalleryItem} delegate that
        /// returns true for those ReachClip.IGalleryItems that should be included
        /// in the result.
        /// </param>
        /// <returns>An array of IGalleryItems.</returns>
        IGalleryItem[] All(Predicate<IGalleryItem> match);

        /// <summary>
        /// Saves the given CalsaTia.IGalleryItem to the database.
        /// </summary>
        /// <returns>@true if the item could be saved; @false otherwise.</returns>
        /// <param name="item">The CalsaTia.IGalleryItem to save.</param>
        bool Save(IGalleryItem item);

        /// <summary>
        /// Attempts to remove a saved CalsaTia.IGalleryItem from the database,
        /// optionally also deleting the item's clip file from the local filesystem,
        /// too.
        /// </summary>
        /// <param name="id">The item ID string.</param>
        /// <param name="destroyFile">If set to <c>true</c> destroy file.</param>
        bool Remove(string id, bool destroyFile = false);

        /// <summary>
        /// Removes all saved CalsaTia.IGalleryItem entries from the database,
        /// optionally also deleting each item's clip files from the local filesystem,
        /// too.
        /// </summary>
        /// <returns>The number of items removed from the database.</returns>
        /// <param name="destroyFiles">If set to <c>true</c> destroy files.</param>
        int RemoveAll(bool destroyFiles = false);

        /// <summary>
        /// Removes all saved CalsaTia.IGalleryItems from the database that do
        /// not have an assigned collection.
        /// </summary>
        /// <returns>The number of items removed from the database.</returns>
        int RemoveAllUntrackedItems();

        /// <summary>
        /// Removes all CalsaTia.IGalleryItems from the database that belong
        /// to the specified CalsaTia.IGalleryCollection, optionally also
        /// deleting each item's stored clip file from the local filesystem, too.
        /// </summary>
        /// <returns>The number of items removed from the database.</returns>
        /// <param name="collection">The name of the collection to match.</param>
        int RemoveAllForCollection(string collection, bool destroyFiles = false);

        /// <summary>
        /// Removes all CalsaTia.IGalleryItems from the database that pass the
        /// System.Predicate test in the given match delegate, optionally
        /// also deleting each item's stored clip file from the local filesystem,
        /// too.
        /// </summary>
        /// <returns>The number of items removed from the database.</returns>
        /// <param name="match">A System.Predicate{CalsaTia.IGalleryItem}
        /// delegate that returns @true for items that should be removed from
        /// the database.</param>
        int RemoveAllItems(Predicate<IGalleryItem> match, bool destroyFiles = false);

        /// <summary>
        /// Gives an ID for a new gallery item before it is saved. Save reports failure only through
        /// its return value, and ItemSavedEvent also fires when the item already existed. Callers
        /// should therefore check Save's result to know whether an entry now exists under the
        /// generated ID.
        /// </summary>
        string GenerateUnusedID();
    }
}
