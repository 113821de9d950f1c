using System.Collections;
using System.IO;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;

namespace Zenvoro.Content.Cache {
/// <summary>
/// The file cache's records on disk: what one FileCacheManager keeps, another on the same folder finds.
/// </summary>
[QnDTestFixture]
public class FileCacheDBTests {

    private string RootDir { get { return Application.temporaryCachePath + "/Tests/FileCacheDB"; } }

    [QnDSetup]
    public void InitTester() {
        TestDir.Remove(RootDir);
    }

    [QnDTearDown]
    public void WindUpTester() {
        TestDir.Remove(RootDir);
    }

    [QnDTest]
    public IEnumerator FileCacheDBTests_EntriesLastAcrossManagers() {
        string key1 = "http://host:8080/app/scenes/one.zip?since=Mon,%2001%20Jan&cb=1";
        string key2 = "some key/with:odd*chars/";
        System.DateTime time1 = new System.DateTime(2001, 1, 1, 1, 1, 1, System.DateTimeKind.Utc).AddTicks(3);
        System.DateTime time2 = new System.DateTime(2002, 1, 1, 1, 1, 1, System.DateTimeKind.Utc);

        FileCacheManager writer = new FileCacheManager(RootDir);
        writer.Cache(key1, time1, new byte[] { 1 });
        writer.Cache(key2, time2, new byte[] { 2 });
        writer.Cache(key1, time2, new byte[] { 3, 4 });

        FileCacheManager reader = new FileCacheManager(RootDir);
        Assert.That(reader.GetAllKeys(), Is.EquivalentTo(new string[] { key1, key2 }), "Keys should be found again");
        Assert.That(reader.GetEntryCacheTime(key1), Is.EqualTo(time2), "The later cache replaces the earlier");
        Assert.That(File.ReadAllBytes(reader.GetElementFilePath(key1)), Is.EqualTo(new byte[] { 3, 4 }));
        IFileCacheEntry entry2 = reader.GetEntry(key2);
        Assert.That(entry2.Key, Is.EqualTo(key2));
        Assert.That(entry2.CacheTime, Is.EqualTo(time2));
        Assert.That(File.ReadAllBytes(entry2.FullFilePath), Is.EqualTo(new byte[] { 2 }));
        Assert.That(Path.GetFileName(entry2.FullFilePath), Is.EqualTo("data"), "A key without a file name keeps its file as 'data'");

        reader.RemoveEntry(key2);
        Assert.That(new FileCacheManager(RootDir).GetAllKeys(), Is.EqualTo(new string[] { key1 }), "A removal lasts too");
        yield break;
    }
}
}
