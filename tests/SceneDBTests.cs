/*
 * Checks that a SceneDB keeps entries under a directory root, reading them back again through a
 * second SceneDB on the same root. Setup gives each test a fresh directory and store, and teardown
 * removes the directory, so no test sees another's entries. The tests cover saving, finding,
 * replacing, removing by id or by predicate, and the rejection of a null entry or an entry with an
 * empty id.
 */
using System;
using System.IO;
using System.Linq;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Content;

namespace belmevel.Internal
{
    [QnDTestFixture]
    public class SceneDBTests
    {
        private string rootDir;
        private SceneDB db;

        [QnDSetup]
        public void InitTester()
        {
            // A fresh directory for each test, so entry counts start at zero.
            rootDir = TestDir.Fresh(Application.temporaryCachePath + "/Tests/SceneDB");
            db = new SceneDB(rootDir);
        }

        [QnDTearDown]
        public void WindUpTester()
        {
            TestDir.Remove(rootDir);
        }

        [QnDTest]
        public void SceneDBTests_SaveFindReplaceRemove()
        {
            SceneDBEntry s1 = NewEntry("S1", "Name1");
            // Three extra ticks put the time below one second, so the check further down shows
            // LastModified is kept to the tick and not rounded.
            s1.LastModified = new DateTime(2001, 1, 1, 1, 1, 1, DateTimeKind.Utc).AddTicks(3);
            SceneDBEntry s2 = NewEntry("S2", "Name2");

            Assert.True(db.Save(s1), "should save S1");
            Assert.True(db.Save(s2), "should save S2");
            DBTestUtil.AssertIDsMatch("All: ", db.All().Select(e => e.ID).ToArray(), new[] { "S1", "S2" });

            // A second SceneDB on the same root finds S1, which shows Save wrote it to the
            // directory and not only to the first instance.
            ISceneDBEntry found = new SceneDB(rootDir).FindEntry("S1");
            Assert.NotNull(found, "a new SceneDB on the same root should find S1");
            Assert.That(found.Name, Is.EqualTo("Name1"), "Name");
            Assert.That(found.Version, Is.EqualTo(new MajMinBuildInfo(1, 2)), "Version");
            Assert.That(found.ManifestID, Is.EqualTo("M_S1"), "ManifestID");
            Assert.That(found.LastModified, Is.EqualTo(s1.LastModified), "LastModified, to the tick");

            s1.Name = null;
            s1.Version = null;
            s1.ManifestID = null;
            s1.LastModified = null;
            // Saving S1 with every field null replaces the stored record rather than merging with
            // it, so each field reads back as null.
            Assert.True(db.Save(s1), "should save S1 again");
            found = db.FindEntry("S1");
            Assert.Null(found.Name, "saving again replaces the record: Name");
            Assert.Null(found.Version, "saving again replaces the record: Version");
            Assert.Null(found.ManifestID, "saving again replaces the record: ManifestID");
            Assert.Null(found.LastModified, "saving again replaces the record: LastModified");

            Assert.True(db.Remove("S2"), "should remove S2");
            Assert.False(db.HasEntry("S2"), "S2 should be gone");
            Assert.Null(db.FindEntry("S2"), "S2 should not be found");
            // Remove returns true only when an entry was there; a second removal of S2 returns
            // false.
            Assert.False(db.Remove("S2"), "removing S2 twice should say false");
            DBTestUtil.AssertIDsMatch("All after remove: ", db.All().Select(e => e.ID).ToArray(), new[] { "S1" });
        }

        [QnDTest]
        public void SceneDBTests_FindEntryGivesAFreshObject()
        {
            db.Save(NewEntry("S1", "Name1"));

            SceneDBEntry first = (SceneDBEntry)db.FindEntry("S1");
            first.Name = "Changed";

            // Each FindEntry call returns its own object, so changing one found entry does not
            // affect the stored record.
            Assert.That(db.FindEntry("S1").Name, Is.EqualTo("Name1"), "changing a found entry should not change the next one found");
        }

        [QnDTest]
        public void SceneDBTests_RemoveAllEntries()
        {
            db.Save(NewEntry("S1", "keep"));
            db.Save(NewEntry("S2", "drop"));
            db.Save(NewEntry("S3", "drop"));

            // A null predicate removes nothing and returns 0; it is not taken as "match all".
            Assert.That(db.RemoveAllEntries(null), Is.EqualTo(0), "no predicate removes nothing");
            // The return value counts the entries removed: two named "drop".
            Assert.That(db.RemoveAllEntries(e => e.Name == "drop"), Is.EqualTo(2), "the matching entries are removed");
            DBTestUtil.AssertIDsMatch("after RemoveAllEntries: ", db.All().Select(e => e.ID).ToArray(), new[] { "S1" });

            // RemoveAll also returns how many it removed, here only the S1 left over.
            Assert.That(db.RemoveAll(), Is.EqualTo(1), "RemoveAll removes the rest");
            Assert.That(db.All().Length, Is.EqualTo(0), "nothing is left");
        }

        [QnDTest]
        public void SceneDBTests_SaveRejectsMissingEntryOrID()
        {
            // A null entry is turned down with false instead of an exception.
            Assert.False(db.Save(null), "a null entry is not saved");

            bool threw = false;
            try
            {
                // An empty id throws instead of returning false, unlike a null entry.
                db.Save(NewEntry("", "NoID"));
            }
            catch (ArgumentException)
            {
                threw = true;
            }
            Assert.True(threw, "an entry without an id throws ArgumentException");
            // The entry with no id is not stored.
            Assert.That(db.All().Length, Is.EqualTo(0), "nothing is stored");
        }

        private static SceneDBEntry NewEntry(string id, string name)
        {
            SceneDBEntry entry = new SceneDBEntry();
            entry.ID = id;
            entry.Name = name;
            entry.Version = new MajMinBuildInfo(1, 2);
            entry.ManifestID = "M_" + id;
            // Every entry gets the same version and time and a manifest id made from its own id,
            // "M_" + id, which the checks in the first test expect.
            entry.LastModified = new DateTime(2001, 1, 1, 1, 1, 1, DateTimeKind.Utc);
            return entry;
        }
    }
}
