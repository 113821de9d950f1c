using System.Collections;
using System.IO;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;

namespace Zenvoro.Content.Cache {
/// <summary>
/// Entries cached asynchronously: written in the background, stored when polled, or cancelled.
/// </summary>
[QnDTestFixture]
public class FileCacheEntryTests {

    private string RootDir { get { return Application.temporaryCachePath + "/Tests/FileCacheEntry"; } }

    /// <summary>
    /// The folder is emptied first so that entries left by an earlier run cannot be found by the
    /// new manager.
    /// </summary>
    [QnDSetup]
    public void InitTester() {
        TestDir.Remove(RootDir);
    }

    [QnDTearDown]
    public void WindUpTester() {
        TestDir.Remove(RootDir);
    }

    [QnDTest]
    public IEnumerator FileCacheEntryTests_AsyncEntryFinishes() {
        FileCacheManager manager = new FileCacheManager(RootDir);
        IFileCacheEntry completedEntry = null;
        manager.CacheCompleteEvent += (entry, mgr) => { completedEntry = entry; };
        System.DateTime time = new System.DateTime(2003, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

        IFileCacheEntry asyncEntry = manager.CacheAsync("async", time, new byte[] { 5, 6 });
        Assert.True(manager.IsCurrentlyCaching("async"), "Caching until the entry is polled");
        Assert.False(manager.HasCachedEntry("async"), "Not cached before it is done");
        Assert.That(manager.GetEntry("async"), Is.SameAs(asyncEntry), "The entry under way is the one looked up");

        // Ten seconds of real time caps the wait, so a write that never ends fails the test
        // instead of hanging the coroutine.
        float end = Time.realtimeSinceStartup + 10f;
        while (!asyncEntry.IsDone) {
            Assert.Less(Time.realtimeSinceStartup, end, "The write should end");
            // Each pass yields a frame and then polls IsDone again.
            yield return false;
        }
        Assert.Null(asyncEntry.Error);
        Assert.False(asyncEntry.Cancelled);
        Assert.That(completedEntry, Is.SameAs(asyncEntry), "The complete event carries the entry");
        Assert.False(manager.IsCurrentlyCaching("async"));
        Assert.That(manager.GetEntryCacheTime("async"), Is.EqualTo(time));
        Assert.That(File.ReadAllBytes(asyncEntry.FullFilePath), Is.EqualTo(new byte[] { 5, 6 }));
        Assert.That(asyncEntry.FullFilePath, Is.EqualTo(manager.GetElementFilePath("async")));
    }

    [QnDTest]
    public IEnumerator FileCacheEntryTests_RemovedWhileCachingIsCancelled() {
        FileCacheManager manager = new FileCacheManager(RootDir);
        IFileCacheEntry cancelledEntry = null;
        bool completed = false;
        manager.CacheCancelledEvent += (entry, mgr) => { cancelledEntry = entry; };
        manager.CacheCompleteEvent += (entry, mgr) => { completed = true; };

        IFileCacheEntry asyncEntry = manager.CacheAsync("cancelled", System.DateTime.UtcNow, new byte[] { 7 });
        // Removal cancels the entry at once, so Cancelled and the cancelled event are checked
        // before any wait.
        Assert.True(manager.RemoveEntry("cancelled"), "An entry under way can be removed");
        Assert.True(asyncEntry.Cancelled);
        Assert.That(cancelledEntry, Is.SameAs(asyncEntry), "The cancelled event carries the entry");

        float end = Time.realtimeSinceStartup + 10f;
        while (!asyncEntry.IsDone) {
            Assert.Less(Time.realtimeSinceStartup, end, "The write should end");
            yield return false;
        }
        // The wait comes first, so a late complete event would still be seen here.
        Assert.False(completed, "A cancelled entry is not stored");
        Assert.False(manager.HasEntry("cancelled"));
        Assert.False(File.Exists(asyncEntry.FullFilePath));
        // The tmp folder may never be made, so only a folder that exists has to be empty.
        Assert.False(Directory.Exists(RootDir + "/tmp") && Directory.GetFileSystemEntries(RootDir + "/tmp").Length > 0, "Its temporary file is gone");
    }
}
}
