/*
 * Tests the zip unpack and pack operations on real files in a temporary work folder that is
 * recreated before each test and removed after it. MakeZip builds the zips with
 * System.IO.Compression, and each entry holds "text of " followed by its own name, so the unpacked
 * contents can be checked. Run drives each operation to the end, and only then are its Exception,
 * Error, Progress and result paths read.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;

namespace Zenvoro.Content
{
    /// <summary>
    /// The archive jobs: unpacking a zip and packing a folder (SceneContentLoadableTests open an unpacked ARP).
    /// </summary>
    [QnDTestFixture]
    public class ArchiveOpTests
    {
        private string workDir;

        [QnDSetup]
        public void InitTester()
        {
            workDir = TestDir.Fresh(Application.temporaryCachePath + "/Tests/Archives");
            // Makes sure the folder exists before MakeZip writes a zip into it.
            Directory.CreateDirectory(workDir);
        }

        [QnDTearDown]
        public void WindUpTester()
        {
            TestDir.Remove(workDir);
        }

        [QnDTest]
        public void ArchiveOpTests_Unpack()
        {
            string zip = MakeZip("content.zip", "a.txt", "sub/b.txt");

            ZipUnpackOp op = new ZipUnpackOp(zip, workDir + "/out");
            Run(op);

            Assert.Null(op.Exception, "should unpack: " + op.Error);
            Assert.That(op.Progress, Is.EqualTo(1.0f), "Progress ends at 1");
            // UnzipDirectory is compared with Path.GetFullPath, so the op reports the destination
            // as an absolute, normalised path.
            Assert.That(op.UnzipDirectory, Is.EqualTo(Path.GetFullPath(workDir + "/out")), "UnzipDirectory");
            Assert.That(File.ReadAllText(workDir + "/out/a.txt"), Is.EqualTo("text of a.txt"), "a.txt");
            Assert.That(File.ReadAllText(workDir + "/out/sub/b.txt"), Is.EqualTo("text of sub/b.txt"), "sub/b.txt");
            Assert.That(op.UnpackedFilePaths.Length, Is.EqualTo(2), "UnpackedFilePaths names both files");
        }

        [QnDTest]
        public void ArchiveOpTests_UnpackNextToTheZipAndChosenEntries()
        {
            string zip = MakeZip("content.zip", "a.txt", "sub/b.txt");

            // Without a destination argument, the entries land in the zip's own folder, which is
            // workDir.
            ZipUnpackOp op = new ZipUnpackOp(zip);
            Run(op);
            Assert.Null(op.Exception, "should unpack: " + op.Error);
            Assert.True(File.Exists(workDir + "/a.txt"), "without a destination the zip is unpacked next to it");

            // The third argument lists the entry names to extract.
            ZipUnpackOp chosen = new ZipUnpackOp(zip, workDir + "/chosen", new[] { "sub/b.txt" });
            Run(chosen);
            Assert.True(File.Exists(workDir + "/chosen/sub/b.txt"), "the chosen entry is unpacked");
            Assert.False(File.Exists(workDir + "/chosen/a.txt"), "the other entries are not");
        }

        [QnDTest]
        public void ArchiveOpTests_UnpackErrors()
        {
            // An entry named ../evil.txt would resolve to workDir/evil.txt, one level above the
            // out folder.
            string zip = MakeZip("evil.zip", "../evil.txt");
            ZipUnpackOp slip = new ZipUnpackOp(zip, workDir + "/out");
            Run(slip);
            Assert.False(string.IsNullOrEmpty(slip.Error), "an entry outside the target folder is an error");
            // The op's Exception wraps the cause, here an IOException, as its InnerException.
            Assert.True(slip.Exception.InnerException is IOException, "the inner exception says why: " + slip.Exception);
            Assert.False(File.Exists(workDir + "/evil.txt"), "nothing is written outside the target folder");

            ZipUnpackOp missing = new ZipUnpackOp(workDir + "/missing.zip", workDir + "/out");
            Run(missing);
            // The op still reaches IsDone when its input is missing, and the failure shows in
            // Error.
            Assert.True(missing.IsDone && !string.IsNullOrEmpty(missing.Error), "a missing zip is an error");
        }

        [QnDTest]
        public void ArchiveOpTests_Pack()
        {
            string dir = workDir + "/folder";
            Directory.CreateDirectory(dir + "/sub");
            File.WriteAllText(dir + "/a.txt", "text of a.txt");
            File.WriteAllText(dir + "/sub/b.txt", "text of sub/b.txt");
            // 4096 repeated characters compress well, so this file shows whether any compression
            // was applied.
            File.WriteAllText(dir + "/sub/c.txt", new string('c', 4096));

            // The trailing slash does not change the zip's name: it is named after the folder and
            // written beside it, as folder.zip in workDir.
            ZipPackOp op = ZipPackOp.ZipDirectory(dir + "/");
            Run(op);

            Assert.Null(op.Exception, "should pack: " + op.Error);
            Assert.That(op.ZipFilePath, Is.EqualTo(workDir + "/folder.zip"), "the zip is written next to the folder");
            using (ZipArchive archive = ZipFile.OpenRead(op.ZipFilePath))
            {
                Assert.That(archive.Entries.Select(e => e.FullName).OrderBy(n => n).ToArray(), Is.EqualTo(new[] { "a.txt", "sub/b.txt", "sub/c.txt" }),
                    "entries are named relative to the folder");
                ZipArchiveEntry b = archive.GetEntry("sub/b.txt");
                using (StreamReader reader = new StreamReader(b.Open()))
                {
                    Assert.That(reader.ReadToEnd(), Is.EqualTo("text of sub/b.txt"), "the entry holds the file");
                }
                ZipArchiveEntry c = archive.GetEntry("sub/c.txt");
                // A CompressedLength of at least Length means the entry was stored rather than
                // deflated.
                Assert.True(c.CompressedLength >= c.Length, "level 0: even a compressible file is not compressed: " + c.CompressedLength);
            }
        }

        [QnDTest]
        public void ArchiveOpTests_PackErrors()
        {
            // Both ops are built from explicit file lists and a zip path, without ZipDirectory.
            ZipPackOp none = new ZipPackOp(new string[0], workDir + "/none.zip");
            Run(none);
            Assert.False(string.IsNullOrEmpty(none.Error), "no files to pack is an error");

            ZipPackOp missing = new ZipPackOp(new[] { workDir + "/missing.txt" }, workDir + "/missing.zip");
            Run(missing);
            Assert.False(string.IsNullOrEmpty(missing.Error), "a missing file is an error");
        }

        private string MakeZip(string name, params string[] entries)
        {
            string zip = workDir + "/" + name;
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                foreach (string entry in entries)
                {
                    using (StreamWriter writer = new StreamWriter(archive.CreateEntry(entry).Open()))
                    {
                        writer.Write("text of " + entry);
                    }
                }
            }
            return zip;
        }

        /// <summary>
        /// Runs the op synchronously: MoveNext is called until it returns false, without yielding a
        /// frame between steps. Dispose is then called whether or not the op ended with an error.
        /// </summary>
        private static void Run(eldalio.Operations.ISimpleOp op)
        {
            while (op.MoveNext())
            {
            }
            op.Dispose();
        }
    }
}
