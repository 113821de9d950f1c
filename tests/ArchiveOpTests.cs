using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Content.ARP;

namespace Zenvoro.Content
{
    /// <summary>
    /// The archive jobs: unpacking a zip, packing a folder, and unpacking an ARP.
    /// </summary>
    [QnDTestFixture]
    public class ArchiveOpTests
    {
        private string workDir;

        [QnDSetup]
        public void InitTester()
        {
            workDir = TestDir.Fresh(Application.temporaryCachePath + "/Tests/Archives");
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
            Assert.That(op.UnzipDirectory, Is.EqualTo(Path.GetFullPath(workDir + "/out")), "UnzipDirectory");
            Assert.That(File.ReadAllText(workDir + "/out/a.txt"), Is.EqualTo("text of a.txt"), "a.txt");
            Assert.That(File.ReadAllText(workDir + "/out/sub/b.txt"), Is.EqualTo("text of sub/b.txt"), "sub/b.txt");
            Assert.That(op.UnpackedFilePaths.Length, Is.EqualTo(2), "UnpackedFilePaths names both files");
        }

        [QnDTest]
        public void ArchiveOpTests_UnpackNextToTheZipAndChosenEntries()
        {
            string zip = MakeZip("content.zip", "a.txt", "sub/b.txt");

            ZipUnpackOp op = new ZipUnpackOp(zip);
            Run(op);
            Assert.Null(op.Exception, "should unpack: " + op.Error);
            Assert.True(File.Exists(workDir + "/a.txt"), "without a destination the zip is unpacked next to it");

            ZipUnpackOp chosen = new ZipUnpackOp(zip, workDir + "/chosen", new[] { "sub/b.txt" });
            Run(chosen);
            Assert.True(File.Exists(workDir + "/chosen/sub/b.txt"), "the chosen entry is unpacked");
            Assert.False(File.Exists(workDir + "/chosen/a.txt"), "the other entries are not");
        }

        [QnDTest]
        public void ArchiveOpTests_UnpackErrors()
        {
            string zip = MakeZip("evil.zip", "../evil.txt");
            ZipUnpackOp slip = new ZipUnpackOp(zip, workDir + "/out");
            Run(slip);
            Assert.False(string.IsNullOrEmpty(slip.Error), "an entry outside the target folder is an error");
            Assert.True(slip.Exception.InnerException is IOException, "the inner exception says why: " + slip.Exception);
            Assert.False(File.Exists(workDir + "/evil.txt"), "nothing is written outside the target folder");

            ZipUnpackOp missing = new ZipUnpackOp(workDir + "/missing.zip", workDir + "/out");
            Run(missing);
            Assert.True(missing.IsDone && !string.IsNullOrEmpty(missing.Error), "a missing zip is an error");
        }

        [QnDTest]
        public void ArchiveOpTests_Pack()
        {
            string dir = workDir + "/folder";
            Directory.CreateDirectory(dir + "/sub");
            File.WriteAllText(dir + "/a.txt", "text of a.txt");
            File.WriteAllText(dir + "/sub/b.txt", "text of sub/b.txt");
            File.WriteAllText(dir + "/sub/c.txt", new string('c', 4096));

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
                Assert.True(c.CompressedLength >= c.Length, "level 0: even a compressible file is not compressed: " + c.CompressedLength);
            }
        }

        [QnDTest]
        public void ArchiveOpTests_PackErrors()
        {
            ZipPackOp none = new ZipPackOp(new string[0], workDir + "/none.zip");
            Run(none);
            Assert.False(string.IsNullOrEmpty(none.Error), "no files to pack is an error");

            ZipPackOp missing = new ZipPackOp(new[] { workDir + "/missing.txt" }, workDir + "/missing.zip");
            Run(missing);
            Assert.False(string.IsNullOrEmpty(missing.Error), "a missing file is an error");
        }

        [QnDTest]
        public void ArchiveOpTests_UnpackARP()
        {
            string zip = MakeARPZip("scene.zip", true);
            string unpacked = Path.GetFullPath(workDir + "/scene");

            ARPUnpackOp op = new ARPUnpackOp(ARPAppHelper.CurrentAppInfo, zip, unpacked);
            Run(op);

            Assert.Null(op.Exception, "should unpack the ARP: " + op.Error);
            IARPManifest manifest = op.UnpackedManifest;
            Assert.NotNull(manifest, "the manifest.xml is parsed");
            Assert.That(manifest.VersionInfo.Name, Is.EqualTo("TestARP"), "the manifest's name");
            IContentConfig[] configs = manifest.GetAllContentConfigs();
            Assert.That(configs.Length, Is.EqualTo(1), "the manifest's content");
            Assert.That(configs[0].FullFilePath, Is.EqualTo(unpacked + "/tex.png"), "the content's files are in the unpacked folder");

            IARPManifest opened = ARPUnpackOp.OpenUnpackedARP(ARPAppHelper.CurrentAppInfo, unpacked);
            Assert.NotNull(opened, "OpenUnpackedARP parses a folder that is already unpacked");
            Assert.That(opened.GetAllContentConfigs()[0].FullFilePath, Is.EqualTo(unpacked + "/tex.png"), "with the folder as its base");
        }

        [QnDTest]
        public void ArchiveOpTests_UnpackARPErrors()
        {
            ARPUnpackOp noManifest = new ARPUnpackOp(ARPAppHelper.CurrentAppInfo, MakeARPZip("nomanifest.zip", false), workDir + "/nomanifest");
            Run(noManifest);
            Assert.False(string.IsNullOrEmpty(noManifest.Error), "an ARP without manifest.xml is an error");
            Assert.Null(noManifest.UnpackedManifest, "and gives no manifest");

            File.WriteAllText(workDir + "/notazip.zip", "not a zip");
            ARPUnpackOp notAZip = new ARPUnpackOp(ARPAppHelper.CurrentAppInfo, workDir + "/notazip.zip", workDir + "/notazip");
            Run(notAZip);
            Assert.False(string.IsNullOrEmpty(notAZip.Error), "a file that is not a zip is an error");
            Assert.NotNull(notAZip.Exception.InnerException, "the unzip's own error is kept as the inner exception");

            Assert.Null(ARPUnpackOp.OpenUnpackedARP(ARPAppHelper.CurrentAppInfo, workDir + "/nomanifest"), "a folder without manifest.xml opens to null");
            string unpacked = workDir + "/scene";
            Run(new ARPUnpackOp(ARPAppHelper.CurrentAppInfo, MakeARPZip("scene.zip", true), unpacked));
            Assert.Null(ARPUnpackOp.OpenUnpackedARP(null, unpacked), "without app info the manifest can't be read");
        }

        private string MakeARPZip(string name, bool withManifest)
        {
            string zip = workDir + "/" + name;
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                if (withManifest)
                {
                    using (StreamWriter writer = new StreamWriter(archive.CreateEntry("manifest.xml").Open()))
                    {
                        writer.Write("<Document>"
                            + "<VersionInfo><ManifestInfo Name=\"TestARP\" /><ManifestVersion VersionNumber=\"0\" /></VersionInfo>"
                            + "<ContentConfigs><ContentConfig Name=\"Tex\" Path=\"tex.png\" ContentType=\"texture\" /></ContentConfigs>"
                            + "</Document>");
                    }
                }
                using (BinaryWriter writer = new BinaryWriter(archive.CreateEntry("tex.png").Open()))
                {
                    writer.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47 });
                }
            }
            return zip;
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

        private static void Run(eldalio.Operations.ISimpleOp op)
        {
            while (op.MoveNext())
            {
            }
            op.Dispose();
        }
    }
}
