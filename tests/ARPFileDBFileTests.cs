/*
 * Each test gets a new ARPFileDB inside a temporary folder, which is removed afterwards. The
 * single test saves one entry and then checks how the database compares a server's last-modified
 * time with the stored one.
 */
using System;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;

namespace belmevel.Internal
{
    /// <summary>
    /// ARPFileDB: whether the files ARPFileDLOp saved are up to date with the server's time (ChannelDownloadTests save them).
    /// </summary>
    [QnDTestFixture]
    public class ARPFileDBFileTests
    {
        private string rootDir;
        private ARPFileDB db;

        [QnDSetup]
        public void InitTester()
        {
            // The database is placed under rootDir, so removing rootDir in teardown also removes
            // the database.
            rootDir = TestDir.Fresh(Application.temporaryCachePath + "/Tests/ARPFileDBFiles");
            db = new ARPFileDB(rootDir + "/db");
        }

        [QnDTearDown]
        public void WindUpTester()
        {
            TestDir.Remove(rootDir);
        }

        [QnDTest]
        public void ARPFileDBFileTests_LastModifiedTimeIsUpToDate()
        {
            DateTime stored = new DateTime(2015, 7, 8, 9, 10, 11, DateTimeKind.Utc);
            Assert.False(db.LastModifiedTimeIsUpToDate("F3", stored), "a missing entry is not up to date");

            // The stored time is 900 ms past a whole second. The asserts below show that times are
            // compared by whole seconds: a server time 100 ms past that second is still up to
            // date, and one a full second later is not.
            db.Save(new ARPFileDBEntry() { ID = "F3", ItemType = ARPFileDBEntryType.Zip, LastModified = stored.AddMilliseconds(900) });

            Assert.True(db.LastModifiedTimeIsUpToDate("F3", stored.AddMilliseconds(100)), "the same second is up to date");
            Assert.True(db.LastModifiedTimeIsUpToDate("F3", stored.AddHours(-1)), "an older server time is up to date");
            Assert.False(db.LastModifiedTimeIsUpToDate("F3", stored.AddSeconds(1)), "a newer server time is not up to date");
        }
    }
}
