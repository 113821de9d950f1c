using System.Collections;
using System.IO;
using belmevel.Internal;
using eldalio.Operations;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;

namespace Zenvoro.Content.Cache {
/// <summary>
/// DownloadCacheManager against the content server stand-in.
/// </summary>
[QnDTestFixture]
public class DownloadCacherTests {

    private class CountingBridge : WWWBridge {
        public static int Started;
        public override void Start(string url, byte[] postData, System.Collections.Generic.Dictionary<string, string> headers) {
            Started++;
            base.Start(url, postData, headers);
        }
    }

    private string RootDir { get { return Application.temporaryCachePath + "/Tests/DownloadCacher"; } }

    private string ServerFile(string path) {
        return ServerAuthManager.AuthPrefs.ServerURL.TrimEnd('/') + "/" + path;
    }

    private DownloadCacheManager NewManager() {
        return new DownloadCacheManager(new FileCacheManager(RootDir + "/cache"));
    }

    // True while the download runs; fails past half a minute.
    private static bool Waiting(IDownloadCacheEntry entry, float start) {
        Assert.Less(Time.realtimeSinceStartup, start + 30f, "The download should end: " + entry.Url);
        return !entry.IsDone;
    }

    [QnDSetup]
    public void InitTester() {
        TestDir.Remove(RootDir);
    }

    [QnDTearDown]
    public void WindUpTester() {
        DownloadCacheEntry.SetWebBridgeResolver(null);
        TestDir.Remove(RootDir);
    }

    [QnDTest]
    public IEnumerator DownloadCacherTests_DownloadIsCachedWithServerTime() {
        DownloadCacheManager manager = NewManager();
        string url = ServerFile("app/scenes/one/model.obj");
        IDownloadCacheEntry postEntry = null;
        DownloadCacheInstructionMap map = new DownloadCacheInstructionMap();
        map.URL = url;
        map.PostDownloadCB = (forEntry, progressCB) => {
            postEntry = forEntry;
            return new SimpleOperation(CheckDownloadedFile(forEntry));
        };

        IDownloadCacheEntry entry = manager.DownloadUrl(map);
        for (float start = Time.realtimeSinceStartup; Waiting(entry, start); ) { yield return false; }

        Assert.Null(entry.Error);
        Assert.True(entry.UpdatedCache, "A 200 updates the cache");
        Assert.That(postEntry, Is.SameAs(entry), "The post-download logic gets the entry");
        Assert.That(File.ReadAllText(entry.FullFilePath), Does.StartWith("# One triangle."));
        Assert.That(manager.FileCache.GetElementFilePath(url), Is.EqualTo(entry.FullFilePath));
        Assert.NotNull(entry.CacheTime, "The cache time is the server's Last-Modified");
        Assert.That(entry.CacheTime.Value.Ticks % System.TimeSpan.TicksPerSecond, Is.EqualTo(0), "Last-Modified is in whole seconds");
        Assert.That(manager.FileCache.GetEntryCacheTime(url), Is.EqualTo(entry.CacheTime));
        Assert.That(manager.LookupUrl(url).FullFilePath, Is.EqualTo(entry.FullFilePath), "The cached file is looked up by its URL");
    }

    private IEnumerator CheckDownloadedFile(IDownloadCacheEntry entry) {
        Assert.True(File.Exists(entry.FullFilePath), "The file is cached before the post-download logic runs");
        yield break;
    }

    [QnDTest]
    public IEnumerator DownloadCacherTests_NotModifiedLeavesCache() {
        DownloadCacheManager manager = NewManager();
        string url = ServerFile("app/scenes/one/manifest.xml");
        IDownloadCacheEntry first = manager.DownloadUrl(url);
        for (float start = Time.realtimeSinceStartup; Waiting(first, start); ) { yield return false; }
        Assert.Null(first.Error);
        File.WriteAllText(first.FullFilePath, "kept");

        IDownloadCacheEntry second = manager.DownloadUrl(url);
        for (float start = Time.realtimeSinceStartup; Waiting(second, start); ) { yield return false; }
        Assert.Null(second.Error);
        Assert.False(second.UpdatedCache, "If-Modified-Since from the cached time gives a 304");
        Assert.That(second.CacheTime, Is.EqualTo(first.CacheTime));
        Assert.That(File.ReadAllText(second.FullFilePath), Is.EqualTo("kept"), "A 304 leaves the cached file as it is");

        DownloadCacheInstructionMap map = new DownloadCacheInstructionMap();
        map.URL = ServerFile("app/scenes/two/manifest.xml");
        map.VirtualEntry = FileCacheEntry.CreateFinishedEntry(map.URL, "VirtualEntryPath", first.CacheTime.Value.AddDays(1));
        map.PrepareDownloadLogic = Zenvoro.Content.ARP.ARPDownloadHelper.DownloadPreparationLogic; // the time goes as since=, as ARPFileDLOp asks
        IDownloadCacheEntry virtualHit = manager.DownloadUrl(map);
        for (float start = Time.realtimeSinceStartup; Waiting(virtualHit, start); ) { yield return false; }
        Assert.Null(virtualHit.Error);
        Assert.False(virtualHit.UpdatedCache, "The virtual entry's time gives a 304");
        Assert.That(virtualHit.FullFilePath, Is.EqualTo("VirtualEntryPath"));
        Assert.That(virtualHit.CacheTime, Is.EqualTo(map.VirtualEntry.CacheTime));
        Assert.False(manager.FileCache.HasEntry(map.URL), "Nothing was downloaded");
    }

    [QnDTest]
    public IEnumerator DownloadCacherTests_FailuresAndRemovals() {
        DownloadCacheManager manager = NewManager();

        IDownloadCacheEntry missing = manager.DownloadUrl(ServerFile("app/nothing.zip"));
        for (float start = Time.realtimeSinceStartup; Waiting(missing, start); ) { yield return false; }
        Assert.That(missing.Error, Does.Contain("404"));
        Assert.False(manager.FileCache.HasEntry(missing.Url), "A failed download caches nothing");

        DownloadCacheInstructionMap failing = new DownloadCacheInstructionMap();
        failing.URL = ServerFile("app/scenes/two/model.obj");
        failing.RemoveFromCacheIfFail = true;
        failing.PostDownloadCB = (forEntry, progressCB) => new SimpleOperation(Fail());
        IDownloadCacheEntry failed = manager.DownloadUrl(failing);
        for (float start = Time.realtimeSinceStartup; Waiting(failed, start); ) { yield return false; }
        Assert.That(failed.Exception.InnerException.Message, Is.EqualTo("post-download failure"));
        Assert.False(manager.FileCache.HasEntry(failing.URL), "RemoveFromCacheIfFail drops the file");

        DownloadCacheInstructionMap prepared = new DownloadCacheInstructionMap();
        prepared.URL = "http://content.example/unreachable";
        prepared.RemoveFromCacheAfterComplete = true;
        prepared.PrepareDownloadLogic = (ref string url, ref byte[] postData, ref System.Collections.Generic.Dictionary<string, string> headers) => {
            url = ServerFile("app/scenes/two/model.obj");
        };
        IDownloadCacheEntry completed = manager.DownloadUrl(prepared);
        for (float start = Time.realtimeSinceStartup; Waiting(completed, start); ) { yield return false; }
        Assert.Null(completed.Error, "The prepared URL is the one asked for");
        Assert.True(completed.UpdatedCache);
        Assert.False(manager.FileCache.HasEntry(prepared.URL), "RemoveFromCacheAfterComplete drops the file");
    }

    private IEnumerator Fail() {
        yield return false;
        throw new System.Exception("post-download failure");
    }

    [QnDTest]
    public IEnumerator DownloadCacherTests_RemoteUrlsUseTheResolverBridge() {
        string localFile = RootDir + "/local.txt";
        Directory.CreateDirectory(RootDir);
        File.WriteAllText(localFile, "local");
        DownloadCacheEntry.SetWebBridgeResolver(DownloadCacheEntry.ResolverForRemoteUrls<CountingBridge>());
        CountingBridge.Started = 0;
        DownloadCacheManager manager = NewManager();

        IDownloadCacheEntry local = manager.DownloadUrl("file://" + localFile);
        for (float start = Time.realtimeSinceStartup; Waiting(local, start); ) { yield return false; }
        Assert.Null(local.Error);
        Assert.That(File.ReadAllText(local.FullFilePath), Is.EqualTo("local"));
        Assert.That(CountingBridge.Started, Is.EqualTo(0), "A file URL goes through WWWBridge");

        IDownloadCacheEntry remote = manager.DownloadUrlIfNotCached(ServerFile("app/scenes/two/picture.png"));
        for (float start = Time.realtimeSinceStartup; Waiting(remote, start); ) { yield return false; }
        Assert.Null(remote.Error);
        Assert.That(CountingBridge.Started, Is.EqualTo(1), "A remote URL goes through the resolver's bridge");

        IDownloadCacheEntry again = manager.DownloadUrlIfNotCached(remote.Url);
        Assert.True(again.IsDone, "A cached URL is not asked for again");
        Assert.That(again.FullFilePath, Is.EqualTo(remote.FullFilePath));
        Assert.That(CountingBridge.Started, Is.EqualTo(1));
    }
}
}
