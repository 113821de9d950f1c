/*
 * Tests BelmevelPageBridge with one page ID, whose stored files sit under the temporary cache in
 * data/pages/test_page. Setup and teardown remove both that page folder and a work folder.
 * MakePageDir builds source folders in the work folder, each with img/logo.png and, optionally,
 * default.html. The tests hand these folders to SetPageFiles and check what the bridge keeps.
 */
using System;
using System.IO;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;

namespace belmevel.Internal
{
    [QnDTestFixture]
    public class BelmevelPageBridgeTests
    {
        private const string PageID = "test_page";

        /// <summary>
        /// Removed along with workDir, so page files left by an earlier run are gone when a test
        /// starts.
        /// </summary>
        private static string PageRoot { get { return Application.temporaryCachePath + "/data/pages/" + PageID; } }

        private string workDir;
        private BelmevelPageBridge pages;

        [QnDSetup]
        public void InitTester()
        {
            workDir = Application.temporaryCachePath + "/Tests/PageDB";
            TestDir.Remove(workDir, PageRoot);
            Directory.CreateDirectory(workDir);
            pages = new BelmevelPageBridge();
        }

        [QnDTearDown]
        public void WindUpTester()
        {
            TestDir.Remove(workDir, PageRoot);
        }

        [QnDTest]
        public void BelmevelPageBridgeTests_ClearPageFiles()
        {
            Assert.True(pages.SetPageFiles(PageID, MakePageDir("unpacked", true), false), "should take the page's files");
            // Read before clearing, so the folder can still be checked afterwards.
            string pageDir = pages.GetPageDir(PageID);
            Assert.True(pages.HasPageFiles(PageID), "the page has its files");

            pages.ClearPageFiles(PageID);
            Assert.False(pages.HasPageFiles(PageID), "cleared pages have no files");
            Assert.False(Directory.Exists(pageDir), "the files are deleted");
        }

        [QnDTest]
        public void BelmevelPageBridgeTests_PageNeedsDefaultHtml()
        {
            // SetPageFiles returns true here, yet the page ends up with no page files, because
            // HasPageFiles needs a default.html in the folder.
            Assert.True(pages.SetPageFiles(PageID, MakePageDir("nodefault", false), true), "should take the files");
            Assert.False(pages.HasPageFiles(PageID), "a page without default.html has no page files");
            Assert.False(pages.SetPageFiles(PageID, workDir + "/missing", true), "a missing folder is refused");
        }

        [QnDTest]
        public void BelmevelPageBridgeTests_PageFilesFromTheirOwnSubfolder()
        {
            MakePageDir("wrapped/site", true);
            // The page's folder now holds a site subfolder with default.html. The next call uses
            // that subfolder, which is already inside the page's own folder, as its source.
            Assert.True(pages.SetPageFiles(PageID, workDir + "/wrapped", false), "should take the files");
            Assert.True(pages.SetPageFiles(PageID, pages.GetPageDir(PageID) + "/site", false), "should take the files of its own subfolder");
            Assert.True(pages.HasPageFiles(PageID), "the subfolder's files are the page's");
            Assert.True(File.Exists(pages.GetPageDir(PageID) + "/img/logo.png"), "with their own subfolders");
        }

        [QnDTest]
        public void BelmevelPageBridgeTests_CacheTimeIsUpToDate()
        {
            DateTime serverTime = new DateTime(2010, 3, 4, 5, 6, 7, DateTimeKind.Utc);
            Assert.False(pages.CacheTimeIsUpToDate(PageID, serverTime), "a page without a cache time is not up to date");

            pages.SetPageCacheTimeUTC(PageID, serverTime.AddMilliseconds(300));
            // A new bridge reads the same time back, so the cache time is stored outside the
            // instance.
            Assert.That(new BelmevelPageBridge().GetPageCacheTimeUTC(PageID), Is.EqualTo(serverTime.AddMilliseconds(300)), "the cache time is kept");
            // The stored time is 300 ms past a whole second and the server time 700 ms past it.
            // Both fall in the same second, so they count as up to date.
            Assert.True(pages.CacheTimeIsUpToDate(PageID, serverTime.AddMilliseconds(700)), "times within the same second are up to date");
            Assert.True(pages.CacheTimeIsUpToDate(PageID, serverTime.AddDays(-1)), "an older server time is up to date");
            Assert.False(pages.CacheTimeIsUpToDate(PageID, serverTime.AddSeconds(1)), "a newer server time is not up to date");
        }

        private string MakePageDir(string name, bool withDefault)
        {
            string dir = workDir + "/" + name;
            Directory.CreateDirectory(dir + "/img");
            if (withDefault)
            {
                File.WriteAllText(dir + "/default.html", "<html></html>");
            }
            File.WriteAllText(dir + "/img/logo.png", "png");
            return dir;
        }
    }
}
