/*
 * Runs LandingPageRefreshOp against the configured server and checks the page info and configs it
 * parses. It then downloads both pages with LandingPageDLOp into a BelmevelPageBridge and checks
 * the unpacked HTML, the stored cache time and that the unpack folder is left empty. A second
 * download with the same page info must report both pages as skipped. The page folder under the
 * temporary cache is removed before and after each test, so the first download never finds pages
 * left over from an earlier run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;

namespace belmevel.Internal {
/// <summary>
/// The pre-landing and landing pages from the content server stand-in: the refresh, then their download into the page database.
/// </summary>
[QnDTestFixture]
public class LandingPageDownloadTests {

    /// <summary>
    /// The last-modified time expected for the pages, compared as UTC.
    /// </summary>
    private static readonly DateTime SampleTime = new DateTime(2017, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private string Server { get { return ServerAuthManager.AuthPrefs.ServerURL.TrimEnd('/'); } }

    [QnDSetup]
    public void InitTester() {
        RemoveData();
    }

    [QnDTearDown]
    public void WindUpTester() {
        RemoveData();
    }

    private void RemoveData() {
        // Removing the whole page folder is what makes the first download below fetch both pages
        // instead of skipping them.
        TestDir.Remove(Application.temporaryCachePath + "/data/pages");
    }

    // Steps the op; fails past half a minute.
    private static bool Stepping(eldalio.Operations.ISimpleOp op, float start) {
        // Real time is used, so the 30-second limit holds whatever the frame rate is.
        Assert.Less(Time.realtimeSinceStartup, start + 30f, "The operation should end");
        return op.MoveNext();
    }

    [QnDTest]
    public IEnumerator LandingPageDownloadTests_RefreshAndDownloadPages() {
        // Uses the app's saved auth prefs directly, so the request goes to the configured server.
        LandingPageRefreshOp refreshOp = new LandingPageRefreshOp(ServerAuthManager.AuthPrefs);
        for (float start = Time.realtimeSinceStartup; Stepping(refreshOp, start); ) { yield return false; }
        Assert.Null(refreshOp.Error);
        ILandingPageRefreshResponse response = refreshOp.Response;
        // Besides Error being null, the op must report that the page JSON request itself
        // succeeded.
        Assert.True(response.PageJSONRequestSucceeded);
        ILandingPageRefreshPageInfo pageInfo = response.PageInfo;
        Assert.That(pageInfo.PrelandingPageCacheInfo.ID, Is.EqualTo("prelanding"));
        Assert.That(pageInfo.PrelandingPageCacheInfo.ZipUrl, Is.EqualTo(Server + "/app/pages/prelanding.zip"));
        // LastModifiedTime is nullable, and .Value throws if it was not set; ToUniversalTime puts
        // the parsed value in UTC before it is compared.
        Assert.That(pageInfo.PrelandingPageCacheInfo.LastModifiedTime.Value.ToUniversalTime(), Is.EqualTo(SampleTime));
        Assert.That(pageInfo.LandingPageCacheInfo.ID, Is.EqualTo("landing"));
        Assert.That(pageInfo.LandingPageCacheInfo.ZipUrl, Is.EqualTo(Server + "/app/pages/landing.zip"));
        Assert.That(pageInfo.LandingPageCacheInfo.Version, Is.EqualTo("1"));
        Assert.False(pageInfo.ShouldClearCustomPrelandingPage || pageInfo.ShouldClearCustomLandingPage, "Both pages have a URL");
        Assert.That(response.VuforiaCfg.APIKey, Is.EqualTo("SAMPLE_VUFORIA_LICENSE"));
        Assert.That(pageInfo.BelmevelAnalyticConfigs[0].ServerURL, Is.EqualTo(Server + "/uploads/belmevel"));
        Assert.That(pageInfo.ClientAnalyticConfigs[0].Name, Is.EqualTo("client"));
        Assert.That(pageInfo.ClientAnalyticConfigs[0].CanUseUserID, Is.True, "Mixpanel may use the user id");

        BelmevelPageBridge pageBridge = new BelmevelPageBridge();
        List<string> completed = new List<string>();
        LandingPageDLOp dlOp = new LandingPageDLOp(pageBridge, pageInfo.PrelandingPageCacheInfo, pageInfo.LandingPageCacheInfo);
        // Each completion event appends the page ID, with " skipped" added when the op did not
        // download it, so one list records both the order and the outcome.
        dlOp.PreLandingPageDownloadCompletedEvent += (info, skipped) => { completed.Add(info.ID + (skipped ? " skipped" : "")); };
        dlOp.LandingPageDownloadCompletedEvent += (info, skipped) => { completed.Add(info.ID + (skipped ? " skipped" : "")); };
        for (float start = Time.realtimeSinceStartup; Stepping(dlOp, start); ) { yield return false; }
        Assert.Null(dlOp.Error);
        // Pre-landing completes before landing, and neither is skipped, because setup emptied the
        // page folder.
        Assert.That(completed, Is.EqualTo(new string[] { "prelanding", "landing" }));
        Assert.That(File.ReadAllText(pageBridge.GetPreLandingPageDir() + "/default.html"), Does.Contain("prelanding page from the content server"));
        Assert.That(File.ReadAllText(pageBridge.GetLandingPageDir() + "/default.html"), Does.Contain("landing page from the content server"));
        Assert.That(pageBridge.GetPageCacheTimeUTC("landing"), Is.EqualTo(SampleTime), "The page's cache time is its time in the answer");
        string unpackDir = Application.temporaryCachePath + "/tmp/pageunpack";
        // Passes when the unpack folder is missing or empty; either way, no unpacked files remain.
        Assert.False(Directory.Exists(unpackDir) && Directory.GetFileSystemEntries(unpackDir).Length > 0, "The unpacked folders are gone");

        completed.Clear();
        // Same bridge and same page info: with the cache times already stored, both pages count as
        // up to date.
        LandingPageDLOp again = new LandingPageDLOp(pageBridge, pageInfo.PrelandingPageCacheInfo, pageInfo.LandingPageCacheInfo);
        again.PreLandingPageDownloadCompletedEvent += (info, skipped) => { completed.Add(info.ID + (skipped ? " skipped" : "")); };
        again.LandingPageDownloadCompletedEvent += (info, skipped) => { completed.Add(info.ID + (skipped ? " skipped" : "")); };
        for (float start = Time.realtimeSinceStartup; Stepping(again, start); ) { yield return false; }
        Assert.Null(again.Error);
        Assert.That(completed, Is.EqualTo(new string[] { "prelanding skipped", "landing skipped" }), "Pages up to date are not downloaded again");
    }
}
}
