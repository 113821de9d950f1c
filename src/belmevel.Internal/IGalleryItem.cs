/*
 * Read-only description of one stored gallery item: its ID, type, cache time, path and collection.
 */
using System;

namespace belmevel.Internal
{
    public interface IGalleryItem
    {
        string ID
            { get; }
        GalleryItemType ItemType
            { get; }
        DateTime CacheTime
            { get; }
        string Path
            { get; }
        string Collection
            { get; }
    }
}
