using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using belmevel.Internal;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;

namespace Zenvoro.Content.ARP {
/// <summary>
/// Channels from the content server stand-in downloaded by ChannelDownloadManager into the cache databases.
/// </summary>
[QnDTestFixture]
public class ChannelDownloadTests {

    private GameObject go;
    private ChannelDownloadManager manager;
    private SyncUtil syncUtil;
    /// <summary>
    /// Each event is one entry: "channel started", "channel &lt;status&gt;", "&lt;element id&gt;
    /// &lt;status&gt;", or "completed", "failed" or "cancelled" followed by the channel id.
    /// </summary>
    private List<string> events = new List<string>();

    [QnDSetup]
    public void InitTester() {
        // Data is also removed before the test, so files left by an earlier run cannot make the
        // first download look up to date.
        RemoveData();
        syncUtil = new SyncUtil();
        go = new GameObject("ChannelDownloadTests");
        manager = go.AddComponent<ChannelDownloadManager>();
        manager.ChannelSyncCompletedEvent += (channel) => { events.Add("completed " + channel.ID); };
        manager.ChannelSyncFailedEvent += (channel, error) => { events.Add("failed " + channel.ID + ": " + error); };
        manager.ChannelSyncCancelledEvent += (channel) => { events.Add("cancelled " + channel.ID); };
        manager.ChannelObjectDownloadStartedEvent += (channel) => { events.Add("channel started"); };
        manager.ChannelObjectDownloadCompletedEvent += (channel, dlStatus) => { events.Add("channel " + dlStatus); };
        manager.ChannelElementDownloadCompletedEvent += (channel, element, dlStatus) => { events.Add(element.ID + " " + dlStatus); };
    }

    [QnDTearDown]
    public void WindUpTester() {
        Object.Destroy(go);
        RemoveData();
    }

    private void RemoveData() {
        string cache = Application.temporaryCachePath;
        // These are the data, download cache and unpack directories under the temporary cache
        // path.
        TestDir.Remove(cache + "/data", cache + "/downloadcache", cache + "/tmp/arpunpack");
    }

    /// <summary>
    /// RequestChannel sets this field. The tests read it only after running that enumerator to its
    /// end.
    /// </summary>
    private IChannelCacheInfo channel;

    // Asks the server stand-in for the channel list and keeps the channel of that id.
    private IEnumerator RequestChannel(string id) {
        ServerAuth auth = new ServerAuth();
        auth.ServerURL = ServerAuthManager.AuthPrefs.ServerURL;
        auth.UnlockCode = "SAMPLE";
        ChannelListRequestOp op = new ChannelListRequestOp(auth, syncUtil);
        // The request op is itself an enumerator: each MoveNext advances it, and it returns false
        // once the response or an error is in. The wait is limited to 30 seconds of real time.
        for (float start = Time.realtimeSinceStartup; op.MoveNext(); ) {
            Assert.Less(Time.realtimeSinceStartup, start + 30f, "The channel list should come");
            yield return false;
        }
        Assert.Null(op.Error);
        // Single throws when the id matches no channel, or more than one.
        channel = op.Response.ChannelData.Single(c => c.ID == id);
    }

    // True while the channel downloads; fails past a minute.
    private bool Downloading(string id, float start) {
        // The assert runs in the loop condition, so each frame checks the 60-second limit before
        // checking the download.
        Assert.Less(Time.realtimeSinceStartup, start + 60f, "The download should end");
        return manager.IsDownloadingChannel(id);
    }

    [QnDTest]
    public IEnumerator ChannelDownloadTests_DownloadFillsDatabasesThenSkipsFiles() {
        IEnumerator request = RequestChannel("channel.two");
        while (request.MoveNext()) { yield return false; }

        Assert.True(manager.StartDownloadingChannelRequest(channel, syncUtil));
        // While the first download runs, a second start for the same channel is refused.
        Assert.False(manager.StartDownloadingChannelRequest(channel, syncUtil), "A channel downloads once at a time");
        for (float start = Time.realtimeSinceStartup; Downloading(channel.ID, start); ) { yield return false; }
        // The status prints as 1 here and as 0 on the second run, when nothing is updated.
        Assert.That(events, Is.EqualTo(new string[] { "channel started", "channel 1", "scene.two 1", "completed channel.two" }));

        IChannelDBEntry cEntry = syncUtil.ChannelBridge.FindEntry("channel.two");
        Assert.That(cEntry.ManifestID, Is.EqualTo("manifest.channel.two"));
        Assert.That(cEntry.SceneIDs, Is.EqualTo(new string[] { "scene.two" }));
        Assert.That(cEntry.Name, Is.EqualTo("Channel Two"));
        Assert.That(syncUtil.SceneBridge.FindEntry("scene.two").ManifestID, Is.EqualTo("manifest.scene.two"));
        // The channel's manifest lists both its zip and its icon. The scene's manifest lists only
        // its own zip.
        Assert.That(syncUtil.ManifestBridge.FindEntry("manifest.channel.two").FileIDs, Is.EqualTo(new string[] { "file.channel.two", "file.channel.two.icon" }));
        Assert.That(syncUtil.ManifestBridge.FindEntry("manifest.scene.two").FileIDs, Is.EqualTo(new string[] { "file.scene.two" }));

        IARPFileDBEntry channelFiles = syncUtil.ARPFileBridge.FindEntry("file.channel.two");
        Assert.That(channelFiles.ItemType, Is.EqualTo(ARPFileDBEntryType.Zip));
        // For a zip, Path names the directory it was unpacked into.
        Assert.That(Directory.GetFiles(channelFiles.Path).Select(Path.GetFileName).OrderBy(n => n).ToArray(), Is.EqualTo(new string[] { "manifest.xml", "ui.html" }), "The channel's zip is unpacked into the database");
        Assert.NotNull(channelFiles.LastModified, "The file keeps the server's time");
        IARPFileDBEntry icon = syncUtil.ARPFileBridge.FindEntry("file.channel.two.icon");
        // For a texture, Path is a single file, picture.png.
        Assert.That(icon.ItemType, Is.EqualTo(ARPFileDBEntryType.Texture), "A texture is kept as a texture");
        Assert.That(Path.GetFileName(icon.Path), Is.EqualTo("picture.png"));
        Assert.True(File.Exists(icon.Path));
        string sceneDir = syncUtil.ARPFileBridge.FindEntry("file.scene.two").Path;
        Assert.That(Directory.GetFiles(sceneDir).Select(Path.GetFileName).OrderBy(n => n).ToArray(), Is.EqualTo(new string[] { "manifest.xml", "model.obj", "picture.png" }));

        // Again: the files are up to date, so they are skipped and left as they are.
        File.WriteAllText(sceneDir + "/marker.txt", "kept");
        events.Clear();
        // A new start is accepted because the first download has ended.
        Assert.True(manager.StartDownloadingChannelRequest(channel, syncUtil));
        for (float start = Time.realtimeSinceStartup; Downloading(channel.ID, start); ) { yield return false; }
        Assert.That(events, Is.EqualTo(new string[] { "channel started", "channel 0", "scene.two 0", "completed channel.two" }), "Nothing was updated");
        Assert.True(File.Exists(sceneDir + "/marker.txt"), "The scene's files were not replaced");
    }

    [QnDTest]
    public IEnumerator ChannelDownloadTests_CancelledDownload() {
        IEnumerator request = RequestChannel("channel.one");
        while (request.MoveNext()) { yield return false; }

        Assert.True(manager.StartDownloadingChannelRequest(channel, syncUtil));
        // The test waits for the started event, so the cancel hits a running download rather than
        // one still queued.
        for (float start = Time.realtimeSinceStartup; !events.Contains("channel started"); ) {
            Assert.Less(Time.realtimeSinceStartup, start + 30f, "The download should start");
            yield return false;
        }
        // The cancel takes effect at once: the channel no longer downloads and the count drops to
        // 0.
        Assert.True(manager.CancelChannelDownload(channel.ID));
        Assert.False(manager.IsDownloadingChannel(channel.ID));
        Assert.That(manager.NumDownloadingChannels, Is.EqualTo(0));

        // The test waits one second, so any late completed or failed event would show up in the
        // list.
        for (float end = Time.realtimeSinceStartup + 1f; Time.realtimeSinceStartup < end; ) { yield return false; }
        Assert.That(events, Is.EqualTo(new string[] { "channel started", "cancelled channel.one" }), "A cancelled channel neither completes nor fails");
        Assert.Null(syncUtil.ChannelBridge.FindEntry("channel.one"), "A cancelled channel is not saved");
        // Once cancelled, the channel has no download left, so a second cancel returns false.
        Assert.False(manager.CancelChannelDownload(channel.ID), "Nothing left to cancel");
    }
}
}
