/*
 * Exercises GalleryDB on a fresh folder under the temporary cache: saving, finding and removing
 * items, the most recent item, collections, and rejected saves. NewItem writes a small file into
 * the photos folder and builds an item that points at it. Saving gives the item its own copy of
 * that file, so the tests compare the stored copy with its source. Reopening a GalleryDB on the
 * same root shows that saved items are read back from disk. Setup recreates the folder for each
 * test, and teardown deletes it.
 */
using System;
using System.IO;
using System.Linq;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;

namespace belmevel.Internal
{
    [QnDTestFixture]
    public class GalleryDBTests
    {
        private string rootDir;
        private string photoDir;
        private GalleryDB db;

        [QnDSetup]
        public void InitTester()
        {
            // Counts such as All().Length equal to 0 or 1 rely on this folder holding nothing from
            // earlier tests.
            rootDir = TestDir.Fresh(Application.temporaryCachePath + "/Tests/GalleryDB");
            photoDir = rootDir + "/photos";
            Directory.CreateDirectory(photoDir);
            // The database lives at rootDir; photoDir only holds the source files that items are
            // saved from.
            db = new GalleryDB(rootDir);
        }

        [QnDTearDown]
        public void WindUpTester()
        {
            TestDir.Remove(rootDir);
        }

        [QnDTest]
        public void GalleryDBTests_SaveFindRemove()
        {
            IGalleryItem savedEventItem = null;
            string removedEventID = null;
            // The handlers capture the last item saved and the last ID removed, so that each event
            // can be checked after the call that raises it.
            db.ItemSavedEvent += (item) => savedEventItem = item;
            db.ItemRemovedEvent += (id) => removedEventID = id;

            // GenerateUnusedID gives an ID that no item has yet.
            GalleryItem photo = NewItem(db.GenerateUnusedID(), "album");
            // AddTicks(9) adds sub-millisecond ticks, so the reload check below shows the cache
            // time is stored to the tick.
            photo.CacheTime = new DateTime(2005, 5, 5, 5, 5, 5, DateTimeKind.Utc).AddTicks(9);
            Assert.True(db.Save(photo), "should save the photo");
            Assert.NotNull(savedEventItem, "ItemSavedEvent is raised");
            Assert.That(savedEventItem.ID, Is.EqualTo(photo.ID), "ItemSavedEvent gives the saved item");

            // A new instance rather than db, so the item has to be read back from what was stored
            // on disk.
            IGalleryItem found = new GalleryDB(rootDir).FindGalleryItem(photo.ID);
            Assert.NotNull(found, "a new GalleryDB on the same root should find the photo");
            Assert.That(found.ItemType, Is.EqualTo(GalleryItemType.Texture), "ItemType");
            Assert.That(found.CacheTime, Is.EqualTo(photo.CacheTime), "CacheTime, to the tick");
            Assert.That(found.Path, Is.Not.EqualTo(photo.Path), "the item has its own copy of the file");
            Assert.That(File.ReadAllText(found.Path), Is.EqualTo("png"), "the copy holds the file's content");
            Assert.That(found.Collection, Is.EqualTo("album"), "Collection");
            Assert.That(db.All().Length, Is.EqualTo(1), "one item");

            // The true argument deletes the item's own copy; the source file is left in place.
            Assert.True(db.Remove(photo.ID, true), "should remove the photo");
            Assert.That(removedEventID, Is.EqualTo(photo.ID), "ItemRemovedEvent gives the id");
            Assert.Null(db.FindGalleryItem(photo.ID), "the photo is gone from the database");
            Assert.False(File.Exists(found.Path), "its copy is deleted");
            Assert.True(File.Exists(photo.Path), "the file it was saved from is kept");
            Assert.False(db.Remove(photo.ID), "removing it twice says false");
        }

        [QnDTest]
        public void GalleryDBTests_CacheTimeAndMostRecent()
        {
            // Checked before any save: an empty gallery returns null rather than throwing.
            Assert.Null(db.GetMostRecent(), "an empty gallery has no most recent item");

            GalleryItem older = NewItem("older", null);
            older.CacheTime = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            GalleryItem unset = NewItem("unset", null);
            // Taken before the saves, so the stamped time can be bounded on both sides with a
            // second of slack.
            DateTime before = DateTime.UtcNow;
            db.Save(older);
            db.Save(unset);

            IGalleryItem stamped = db.FindGalleryItem("unset");
            Assert.True(stamped.CacheTime >= before.AddSeconds(-1) && stamped.CacheTime <= DateTime.UtcNow.AddSeconds(1),
                "an item saved without a cache time gets the time of the save: " + stamped.CacheTime.ToString("o"));
            // unset wins because it was stamped with the current time, which is later than older's
            // fixed time.
            Assert.That(db.GetMostRecent().ID, Is.EqualTo("unset"), "the most recent item has the latest cache time");
        }

        [QnDTest]
        public void GalleryDBTests_Collections()
        {
            GalleryItem a1 = NewItem("a1", "A");
            GalleryItem a2 = NewItem("a2", "A");
            GalleryItem b1 = NewItem("b1", "B");
            // The empty-string collection is found by FindGalleryItems(null) below, so null and
            // empty both count as no collection.
            GalleryItem loose = NewItem("loose", string.Empty);
            foreach (GalleryItem item in new[] { a1, a2, b1, loose })
            {
                db.Save(item);
            }

            DBTestUtil.AssertIDsMatch("collection A: ", db.FindGalleryItems("A").Select(i => i.ID).ToArray(), new[] { "a1", "a2" });
            DBTestUtil.AssertIDsMatch("no collection: ", db.FindGalleryItems(null).Select(i => i.ID).ToArray(), new[] { "loose" });

            // The paths are gathered before removal, because the items are gone afterwards.
            string[] copies = db.FindGalleryItems("A").Select(i => i.Path).ToArray();
            Assert.That(db.RemoveAllForCollection("A", true), Is.EqualTo(2), "collection A is removed");
            Assert.False(copies.Any(File.Exists), "destroyFiles deletes the collection's files");
            // Only the item with no collection counts as untracked here; b1 in collection B stays.
            Assert.That(db.RemoveAllUntrackedItems(), Is.EqualTo(1), "the item without a collection is removed");
            DBTestUtil.AssertIDsMatch("left: ", db.All().Select(i => i.ID).ToArray(), new[] { "b1" });
        }

        [QnDTest]
        public void GalleryDBTests_SaveRejectsMissingItemOrID()
        {
            Assert.False(db.Save(null), "a null item is not saved");
            // NewItem still writes a file for a null ID, as noid.png, so only the missing ID
            // causes the rejection.
            Assert.False(db.Save(NewItem(null, "A")), "an item without an id is not saved");
            GalleryItem noPath = NewItem("nopath", "A");
            noPath.Path = null;
            Assert.False(db.Save(noPath), "an item without a file is not saved");
            Assert.That(db.All().Length, Is.EqualTo(0), "nothing is stored");
        }

        /// <summary>
        /// The file's text is "png", which the save test reads back to check the copy's content.
        /// </summary>
        private GalleryItem NewItem(string id, string collection)
        {
            string path = photoDir + "/" + (id ?? "noid") + ".png";
            File.WriteAllText(path, "png");

            GalleryItem item = new GalleryItem();
            item.ID = id;
            item.ItemType = GalleryItemType.Texture;
            item.Path = path;
            item.Collection = collection;
            return item;
        }
    }
}
