using System.Collections;
using System.IO;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;

namespace Zenvoro.Content.Cache {
[QnDTestFixture]
public class FileCacheManagerTests {

    private string RootDir { get { return Application.temporaryCachePath + "/Tests/FileCacheManager"; } }

    [QnDSetup]
    public void InitTester() {
        TestDir.Remove(RootDir);
        // The source files are written straight into RootDir, so it must exist before the cache
        // makes its own "/cache" folder.
        Directory.CreateDirectory(RootDir);
    }

    [QnDTearDown]
    public void WindUpTester() {
        TestDir.Remove(RootDir);
    }

    [QnDTest]
    public IEnumerator FileCacheManagerTests_CacheBytesAndFiles() {
        FileCacheManager manager = new FileCacheManager(RootDir + "/cache");
        int completed = 0;
        manager.CacheCompleteEvent += (entry, mgr) => { completed++; };
        System.DateTime time = new System.DateTime(2001, 2, 3, 4, 5, 6, System.DateTimeKind.Utc);

        // The file is named after the URL's last path segment with the query dropped, so
        // "picture.png?x=1" gives "picture.png".
        IFileCacheEntry fromBytes = manager.Cache("http://host/a/picture.png?x=1", time, new byte[] { 1, 2, 3 });
        Assert.True(fromBytes.IsDone, "Cache writes at once");
        Assert.Null(fromBytes.Error, "Bytes should be cached");
        Assert.That(Path.GetFileName(fromBytes.FullFilePath), Is.EqualTo("picture.png"), "The file keeps the URL's file name");
        Assert.That(File.ReadAllBytes(manager.GetElementFilePath("http://host/a/picture.png?x=1")), Is.EqualTo(new byte[] { 1, 2, 3 }));
        Assert.That(manager.GetEntryCacheTime("http://host/a/picture.png?x=1"), Is.EqualTo(time));

        string source = RootDir + "/source.txt";
        File.WriteAllText(source, "moved");
        IFileCacheEntry moved = manager.Cache("moved", time, source, false);
        Assert.False(File.Exists(source), "Caching without copy moves the file");
        Assert.That(File.ReadAllText(moved.FullFilePath), Is.EqualTo("moved"));

        File.WriteAllText(source, "copied");
        IFileCacheEntry copied = manager.Cache("http://host/copied/", time, source, true);
        Assert.True(File.Exists(source), "Caching with copy keeps the file");
        Assert.That(File.ReadAllText(copied.FullFilePath), Is.EqualTo("copied"));
        // The key ends in '/', so it has no last segment to use as a file name.
        Assert.That(Path.GetFileName(copied.FullFilePath), Is.EqualTo("data"), "A key without a file name keeps its file as 'data'");

        IFileCacheEntry missing = manager.Cache("missing", time, RootDir + "/none.txt", true);
        Assert.NotNull(missing.Error, "A missing file can't be cached");
        // A failed cache raises no complete event, so it adds nothing to the count checked below.
        Assert.False(manager.HasEntry("missing"), "A failed cache leaves no entry");

        // The three-tick offset shows the stored time is kept to the tick, not rounded.
        manager.Cache("moved", time.AddTicks(3), new byte[] { 4 });
        FileCacheManager other = new FileCacheManager(RootDir + "/cache");
        // A second manager on the same folder reads what the first one wrote. "missing" is absent,
        // and "moved" appears once.
        Assert.That(other.GetAllKeys(), Is.EquivalentTo(new string[] { "http://host/a/picture.png?x=1", "moved", "http://host/copied/" }), "Another manager on the folder finds them");
        Assert.That(other.GetEntryCacheTime("moved"), Is.EqualTo(time.AddTicks(3)), "The later cache replaces the earlier, its time to the tick");
        Assert.That(File.ReadAllBytes(other.GetElementFilePath("moved")), Is.EqualTo(new byte[] { 4 }));
        // The four events come from picture.png, the moved file, the copied file and the recache
        // of "moved".
        Assert.That(completed, Is.EqualTo(4), "One complete event for each cached file");

        // An async cache still pending is replaced by a synchronous cache of the same key. The
        // value 6 and its time win.
        IFileCacheEntry pending = manager.CacheAsync("moved", time, new byte[] { 5 });
        manager.Cache("moved", time.AddTicks(6), new byte[] { 6 });
        while (!pending.IsDone) { yield return false; }
        Assert.True(pending.Cancelled, "A later cache of the key cancels its pending one");
        Assert.That(File.ReadAllBytes(manager.GetElementFilePath("moved")), Is.EqualTo(new byte[] { 6 }));
        Assert.That(manager.GetEntry("moved").CacheTime, Is.EqualTo(time.AddTicks(6)));
    }

    [QnDTest]
    public IEnumerator FileCacheManagerTests_RemoveEntries() {
        FileCacheManager manager = new FileCacheManager(RootDir + "/cache");
        System.DateTime time = System.DateTime.UtcNow;
        IFileCacheEntry first = manager.Cache("first", time, new byte[] { 1 });
        manager.Cache("second", time, new byte[] { 2 });
        manager.Cache("third", time, new byte[] { 3 });

        Assert.True(manager.RemoveEntry("first"), "A cached entry is removed");
        Assert.False(File.Exists(first.FullFilePath), "Its file is gone");
        // A fresh manager checks that the removal reached the records on disk, not just memory.
        Assert.False(new FileCacheManager(RootDir + "/cache").HasEntry("first"), "A removal lasts");
        Assert.Null(manager.GetEntry("first"));
        Assert.False(manager.RemoveEntry("first"), "Nothing left to remove");
        Assert.True(manager.HasCachedEntry("second"), "The others stay");

        // The return is true while entries remain to be removed, and false once none are left.
        Assert.True(manager.RemoveAllEntries());
        Assert.That(manager.GetAllKeys(), Is.Empty);
        Assert.False(manager.RemoveAllEntries(), "Nothing left to remove");
        yield break;
    }
}
}
