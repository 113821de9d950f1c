/*
 * Requests the channel list for unlock code SAMPLE and checks the parsed response against what the
 * configured content server returns. The first test goes through SyncManager, with its receiver on
 * a new GameObject and a page opened, and waits for the completed event to fill in the response.
 * The other two tests build ChannelListRequestOp directly and step it once per frame through
 * Stepping until MoveNext returns false. The page and the sync object are kept in fields so that
 * the teardown can release them. Appending /legacy to the server URL is what makes the server
 * answer in the legacy shape.
 */
using System;
using System.Collections;
using System.Linq;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Content.ARP;

namespace belmevel.Internal {
/// <summary>
/// The channel list of the unlock code SAMPLE from the content server stand-in: in the new format as the app asks
/// for it (SyncManager, the channel list bridge once the page is ready), only for the codes asked for, and in the
/// legacy format.
/// </summary>
[QnDTestFixture]
public class ChannelListRequestTests {

    /// <summary>
    /// Only the SyncManager test sets this; in the other tests it stays null, so the teardown
    /// disposes it through ?. .
    /// </summary>
    private PageStandIn page;
    private GameObject syncObject;

    [QnDTearDown]
    public void WindUpTester() {
        page?.Dispose();
        // Destroys the GameObject that carries the channel list bridge component, so that the
        // component does not outlive the test.
        UnityEngine.Object.Destroy(syncObject);
    }

    /// <summary>
    /// The last-modified time the server gives the new-format channel data and the legacy file
    /// entries; it is compared tick for tick with the parsed times.
    /// </summary>
    private static readonly DateTime SampleTime = new DateTime(2017, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Trailing slashes are trimmed so that Server + "/app/..." has a single slash, matching the
    /// absolute URLs the response carries.
    /// </summary>
    private string Server { get { return ServerAuthManager.AuthPrefs.ServerURL.TrimEnd('/'); } }

    /// <summary>
    /// Builds auth for the given server with unlock code SAMPLE; each test changes UnlockCode or
    /// the URL to pick its case.
    /// </summary>
    private static ServerAuth AuthFor(string serverURL) {
        ServerAuth auth = new ServerAuth();
        auth.ServerURL = serverURL;
        auth.UnlockCode = "SAMPLE";
        return auth;
    }

    // Steps the op; fails past half a minute.
    private static bool Stepping(eldalio.Operations.ISimpleOp op, float start) {
        // Checked before every step using real time, so the limit holds whatever the frame rate
        // is.
        Assert.Less(Time.realtimeSinceStartup, start + 30f, "The request should end");
        // True while the op still has work; each caller's loop yields one frame for every true.
        return op.MoveNext();
    }

    [QnDTest]
    public IEnumerator ChannelListRequestTests_NewFormatThroughSyncManager() {
        // Stored in the field before anything can fail, so the teardown disposes it.
        page = new PageStandIn();
        syncObject = new GameObject("ChannelListRequestTests-Sync");
        SyncManager syncManager = new SyncManager();
        // The receiver is a component, so it needs a GameObject; its IsRequesting flag is polled
        // in the loop below.
        syncManager.ChannelListReceiver = syncObject.AddComponent<CoherentChannelListBridgeBehaviour>();
        string requestedCode = null;
        IChannelListResponse response = null;
        // The handlers only capture values; the loop below waits until response is non-null.
        syncManager.ChannelListRequestStartedEvent += (unlockCode) => { requestedCode = unlockCode; };
        syncManager.ChannelListRequestCompletedEvent += (unlockCode, listResponse) => { response = listResponse; };
        // Sets the unlock code the request is made for; the started event is expected to report it
        // back.
        ARPAuthHelper.SetUnlockCode("SAMPLE");

        // True means a request was actually started.
        Assert.True(syncManager.StartChannelListRequest());
        for (float start = Time.realtimeSinceStartup; response == null; ) {
            Assert.Less(Time.realtimeSinceStartup, start + 30f, "The channel list should come");
            // While the first request is in flight, a second start must be refused; once the
            // receiver is idle the check is skipped, because starting again would then be allowed.
            if (syncManager.ChannelListReceiver.IsRequesting) {
                Assert.False(syncManager.StartChannelListRequest(), "One request at a time");
            }
            yield return false;
        }
        Assert.That(requestedCode, Is.EqualTo("SAMPLE"));
        // ErrorMsg is passed as the assertion message so that a failure shows the error the server
        // or parser gave.
        Assert.That(response.ErrorCode, Is.EqualTo(ChannelListRequestErrorType.None), response.ErrorMsg);
        Assert.That(response.LegacyRequest, Is.False);

        // In the new format there is exactly one unlock code entry, and it lists the channels it
        // opens in server order.
        Assert.That(response.UnlockCodeData.Length, Is.EqualTo(1));
        Assert.That(response.UnlockCodeData[0].ID, Is.EqualTo("uc.sample"));
        Assert.That(response.UnlockCodeData[0].ChannelIDs, Is.EqualTo(new string[] { "channel.one", "channel.two" }));

        Assert.That(response.ChannelData.Select(c => c.ID).ToArray(), Is.EqualTo(new string[] { "channel.one", "channel.two" }));
        // Index 1 is channel.two, by the order checked on the line above.
        IChannelCacheInfo two = response.ChannelData[1];
        Assert.That(two.Name, Is.EqualTo("Channel Two"));
        Assert.That(two.Version.ToString(), Is.EqualTo("1.0"));
        Assert.That(two.LastModifiedTime, Is.EqualTo(SampleTime));
        Assert.That(two.Manifest.ID, Is.EqualTo("manifest.channel.two"));
        Assert.That(two.Manifest.IsOverride, Is.False);
        Assert.That(two.Manifest.Files.Select(f => f.ID).ToArray(), Is.EqualTo(new string[] { "file.channel.two", "file.channel.two.icon" }));
        // File URLs come back absolute, resolved against the configured server.
        Assert.That(two.Manifest.Files[0].Url, Is.EqualTo(Server + "/app/channels/two.zip"));
        Assert.That(two.Manifest.Files[0].ItemType, Is.EqualTo(ARPFileDBEntryType.Zip));
        Assert.That(two.Manifest.Files[1].ItemType, Is.EqualTo(ARPFileDBEntryType.Texture));
        // Each scene carries its own manifest, here with a single file.
        Assert.That(two.Scenes.Single().ID, Is.EqualTo("scene.two"));
        Assert.That(two.Scenes[0].Manifest.Files.Single().Url, Is.EqualTo(Server + "/app/scenes/two.zip"));
    }

    [QnDTest]
    public IEnumerator ChannelListRequestTests_OnlyTheCodesAskedFor() {
        // The unlock code database is emptied so that only the code in auth is asked for in this
        // first request.
        SyncUtil syncUtil = new SyncUtil();
        syncUtil.UnlockCodeBridge.RemoveAll();
        ServerAuth auth = AuthFor(Server);
        // A code the server does not have; the op must end with a Request error rather than an
        // empty list.
        auth.UnlockCode = "WRONG";
        ChannelListRequestOp op = new ChannelListRequestOp(auth, syncUtil);
        for (float start = Time.realtimeSinceStartup; Stepping(op, start); ) { yield return false; }
        Assert.That(op.Response.ErrorCode, Is.EqualTo(ChannelListRequestErrorType.Request), "A code the server doesn't know fails");

        // Once a code is stored, the request also asks for it, so the response can contain it even
        // though auth still holds WRONG.
        syncUtil.UnlockCodeBridge.Save(new UnlockCodeDBEntry { ID = "uc.sample", Name = "sample" });
        op = new ChannelListRequestOp(auth, syncUtil);
        for (float start = Time.realtimeSinceStartup; Stepping(op, start); ) { yield return false; }
        // Removed before the asserts run, so a failing assert does not leave the entry stored.
        syncUtil.UnlockCodeBridge.RemoveAll();
        // Single() shows exactly one code comes back: the stored one, under the name the server
        // gives it (SAMPLE) rather than the stored name (sample).
        Assert.That(op.Response.UnlockCodeData.Single().Name, Is.EqualTo("SAMPLE"), "The known codes are asked for too");
    }

    [QnDTest]
    public IEnumerator ChannelListRequestTests_LegacyFormat() {
        // The /legacy suffix on the server URL selects the legacy list format.
        ChannelListRequestOp op = new ChannelListRequestOp(AuthFor(Server + "/legacy"), new SyncUtil());
        for (float start = Time.realtimeSinceStartup; Stepping(op, start); ) { yield return false; }
        IChannelListResponse response = op.Response;
        Assert.That(response.ErrorCode, Is.EqualTo(ChannelListRequestErrorType.None), response.ErrorMsg);
        Assert.That(response.LegacyRequest, Is.True);

        // The made-up ID is autogenid_ followed by the unlock code from auth.
        Assert.That(response.UnlockCodeData.Single().ID, Is.EqualTo("autogenid_SAMPLE"), "An unlock code is made up for a legacy list");
        Assert.That(response.UnlockCodeData[0].ChannelIDs, Is.EqualTo(new string[] { "channel.one", "channel.two" }));

        IChannelCacheInfo one = response.ChannelData[0];
        Assert.That(one.ID, Is.EqualTo("channel.one"));
        // A legacy channel's single url is wrapped into an override manifest whose ID, and its
        // only file's ID, is override.g. plus the channel ID; for scenes the prefix is override.s.
        // .
        Assert.That(one.Manifest.ID, Is.EqualTo("override.g.channel.one"), "The channel's url becomes an override manifest");
        Assert.That(one.Manifest.IsOverride, Is.True);
        IARPFileCacheInfo file = one.Manifest.Files.Single();
        Assert.That(file.ID, Is.EqualTo("override.g.channel.one"));
        Assert.That(file.ItemType, Is.EqualTo(ARPFileDBEntryType.Zip));
        Assert.That(file.Url, Is.EqualTo(Server + "/app/channels/one.zip"));
        // The override file takes the channel's last-modified time.
        Assert.That(file.LastModifiedTime, Is.EqualTo(SampleTime));
        Assert.That(one.Scenes.Single().Manifest.ID, Is.EqualTo("override.s.scene.one"));
        Assert.That(one.Scenes[0].Manifest.Files.Single().Url, Is.EqualTo(Server + "/app/scenes/one.zip"));
    }
}
}
