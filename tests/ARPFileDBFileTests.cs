using System;
using System.IO;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;

namespace belmevel.Internal
{
    /// <summary>
    /// ARPFileDB with real files: what ARPFileDLOp does once a file is downloaded or unpacked.
    /// </summary>
    [QnDTestFixture]
    public class ARPFileDBFileTests
    {
        private string rootDir;
        private string workDir;
        private ARPFileDB db;

        [QnDSetup]
        public void InitTester()
        {
            rootDir = TestDir.Fresh(Application.temporaryCachePath + "/Tests/ARPFileDBFiles");
            workDir = rootDir + "/work";
            Directory.CreateDirectory(workDir);
            db = new ARPFileDB(rootDir + "/db");
        }

        [QnDTearDown]
        public void WindUpTester()
        {
            TestDir.Remove(rootDir);
        }

        [QnDTest]
        public void ARPFileDBFileTests_SaveUnpackedFolder()
        {
            string unpacked = workDir + "/unpacked";
            Directory.CreateDirectory(unpacked + "/sub");
            File.WriteAllText(unpacked + "/manifest.xml", "<Document/>");
            File.WriteAllText(unpacked + "/sub/tex.png", "png");
            IARPFileDBEntry saved = null;
            db.EntrySavedEvent += (e) => saved = e;

            Assert.True(db.Save(NewEntry("F1", unpacked), true, false), "should save the unpacked folder");
            Assert.NotNull(saved, "EntrySavedEvent is raised");
            Assert.True(db.HasFiles("F1"), "the entry has files");
            Assert.False(File.Exists(unpacked + "/manifest.xml"), "copy=false moves the files");

            string path = db.FindEntry("F1").Path;
            Assert.True(File.Exists(path + "/manifest.xml") && File.Exists(path + "/sub/tex.png"), "FindEntry's Path is the folder of the files: " + path);
            IARPFileDBEntry[] all = db.All();
            Assert.That(all.Length, Is.EqualTo(1), "one entry");
            Assert.That(all[0].Path, Is.EqualTo(path), "All gives the same resolved Path as FindEntry");

            string removedID = null;
            db.EntryRemovedEvent += (id) => removedID = id;
            Assert.True(db.Remove("F1"), "should remove F1");
            Assert.That(removedID, Is.EqualTo("F1"), "EntryRemovedEvent gives the id");
            Assert.False(Directory.Exists(path), "removing the entry deletes its files");
        }

        [QnDTest]
        public void ARPFileDBFileTests_SaveSingleFileAndDropFiles()
        {
            string texture = workDir + "/tex.png";
            File.WriteAllText(texture, "png");

            Assert.True(db.Save(NewEntry("F2", texture), true, true), "should save the file");
            Assert.True(File.Exists(texture), "copy=true keeps the original");
            string path = db.FindEntry("F2").Path;
            Assert.That(Path.GetFileName(path), Is.EqualTo("tex.png"), "Path names the stored file");
            Assert.That(File.ReadAllText(path), Is.EqualTo("png"), "the stored file is a copy");
            Assert.That(db.FileSize("F2"), Is.EqualTo(3L), "FileSize is the size of the files");

            Assert.True(db.Save(NewEntry("F2", null), true, true), "should save F2 without a path");
            Assert.False(db.HasFiles("F2"), "saving without a path drops the files");
            Assert.NotNull(db.FindEntry("F2"), "the record stays");
        }

        [QnDTest]
        public void ARPFileDBFileTests_LastModifiedTimeIsUpToDate()
        {
            DateTime stored = new DateTime(2015, 7, 8, 9, 10, 11, DateTimeKind.Utc);
            Assert.False(db.LastModifiedTimeIsUpToDate("F3", stored), "a missing entry is not up to date");

            ARPFileDBEntry entry = NewEntry("F3", null);
            entry.LastModified = stored.AddMilliseconds(900);
            db.Save(entry);

            Assert.True(db.LastModifiedTimeIsUpToDate("F3", stored.AddMilliseconds(100)), "the same second is up to date");
            Assert.True(db.LastModifiedTimeIsUpToDate("F3", stored.AddHours(-1)), "an older server time is up to date");
            Assert.False(db.LastModifiedTimeIsUpToDate("F3", stored.AddSeconds(1)), "a newer server time is not up to date");
        }

        private static ARPFileDBEntry NewEntry(string id, string path)
        {
            ARPFileDBEntry entry = new ARPFileDBEntry();
            entry.ID = id;
            entry.ItemType = ARPFileDBEntryType.Zip;
            entry.Path = path;
            return entry;
        }
    }
}
