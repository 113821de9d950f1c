/*
 * Tests that UnlockCodeDB keeps its entries in files under a root folder, which is cleared before
 * and after each test. Entries are read back through a second instance, and entries are removed by
 * name.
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
    public class UnlockCodeDBTests
    {
        private string rootDir;
        private UnlockCodeDB db;

        [QnDSetup]
        public void InitTester()
        {
            rootDir = TestDir.Fresh(Application.temporaryCachePath + "/Tests/UnlockCodeDB");
            db = new UnlockCodeDB(rootDir);
        }

        [QnDTearDown]
        public void WindUpTester()
        {
            TestDir.Remove(rootDir);
        }

        [QnDTest]
        public void UnlockCodeDBTests_SaveAndFind()
        {
            UnlockCodeDBEntry u1 = NewEntry("U1", "code-one");
            u1.ChannelIDs = new[] { "C1", "C2" };
            // The seven extra ticks put sub-millisecond detail into the time, so the round trip
            // must keep full tick precision.
            u1.LastModified = new DateTime(2004, 2, 3, 4, 5, 6, DateTimeKind.Utc).AddTicks(7);
            Assert.True(db.Save(u1), "should save U1");

            // A new instance on the same root must read U1 back from disk, not from memory.
            IUnlockCodeDBEntry found = new UnlockCodeDB(rootDir).FindEntry("U1");
            Assert.NotNull(found, "a new UnlockCodeDB on the same root should find U1");
            Assert.That(found.Name, Is.EqualTo("code-one"), "Name");
            Assert.That(found.ChannelIDs, Is.EqualTo(new[] { "C1", "C2" }), "ChannelIDs");
            Assert.That(found.LastModified, Is.EqualTo(u1.LastModified), "LastModified, to the tick");
            Assert.True(db.HasEntry("U1"), "HasEntry");
        }

        [QnDTest]
        public void UnlockCodeDBTests_RemoveForName()
        {
            db.Save(NewEntry("U1", "shared"));
            db.Save(NewEntry("U2", "shared"));
            db.Save(NewEntry("U3", "other"));

            // Both entries named "shared" go, and only U3 is left.
            Assert.True(db.RemoveForName("shared"), "removing a known name says true");
            DBTestUtil.AssertIDsMatch("after RemoveForName: ", db.All().Select(e => e.ID).ToArray(), new[] { "U3" });
            // A second removal finds no entry with that name and returns false.
            Assert.False(db.RemoveForName("shared"), "removing an unknown name says false");
        }

        private static UnlockCodeDBEntry NewEntry(string id, string name)
        {
            UnlockCodeDBEntry entry = new UnlockCodeDBEntry();
            entry.ID = id;
            entry.Name = name;
            return entry;
        }
    }
}
