using System;
using System.Collections;
using System.IO;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;

namespace Zenvoro.Analytics {
/// <summary>
/// A log queued by a logger comes back from its queue file with all it held.
/// </summary>
[QnDTestFixture]
public class LogTests {

    private GameObject bridgeGO;

    /// <summary>
    /// Named after the bridge's GameObject; removed before and after each run, so no queue file
    /// from another run is read back.
    /// </summary>
    private string BridgeDirectory { get { return string.Format("{0}/a/{1}", Application.temporaryCachePath, "logtests"); } }

    [QnDSetup]
    public void InitTester() {
        RemoveData();
        bridgeGO = new GameObject("logtests");
    }

    [QnDTearDown]
    public void WindUpTester() {
        UnityEngine.Object.Destroy(bridgeGO);
        RemoveData();
    }

    [QnDTest]
    public IEnumerator LogTest_ReadBackFromQueueFile() {
        var bridge = bridgeGO.AddComponent<AnalyticUploadBehaviour>();
        ILog readBack = null;
        // Returns null, so nothing is uploaded; the factory only catches the log handed to it.
        bridge.UploadOpFactoryFunc = (cb_log) => {
            readBack = cb_log;
            return null;
        };

        var log = new Log("queuedLog");
        log.EventName = "ChannelLoaded";
        // The quote and comma here, and the colon and comma in scenes, check that the queue file
        // keeps such text intact.
        log.Message = "channel \"one\", loaded";
        log.Value = 3;
        // Set as UTC; the read-back time is turned to UTC before comparing, as it may come back
        // local.
        log.TimeStamp = new DateTime(2017, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        log.Duration = TimeSpan.FromMilliseconds(1500);
        log["channel"] = "one";
        log["scenes"] = "two:three,four";
        bridge.Log(log);

        bridge.UploadingEnabled = true;
        {
            // Waits at most 5 frames; comparing the difference with 0 ends the wait once
            // frameCount reaches the target.
            int _attemptedWaitFrames = Time.frameCount + 5;
            while (readBack == null && Time.frameCount - _attemptedWaitFrames < 0) yield return false;
        }

        Assert.NotNull(readBack, "After enabling uploading we expect the queued log to be handed to the upload");
        // A different object proves the log went through the queue file.
        Assert.False(ReferenceEquals(log, readBack), "We expect the log to be read back from the queue file, not kept in memory");
        Assert.AreEqual("queuedLog", readBack.ID, "ID");
        Assert.AreEqual("ChannelLoaded", readBack.EventName, "EventName");
        Assert.AreEqual("channel \"one\", loaded", readBack.Message, "Message");
        Assert.AreEqual(3, readBack.Value, "Value");
        Assert.AreEqual(log.TimeStamp, readBack.TimeStamp?.ToUniversalTime(), "TimeStamp");
        Assert.AreEqual(log.Duration, readBack.Duration, "Duration");
        Assert.AreEqual(2, readBack.ParamsCount, "ParamsCount");
        Assert.AreEqual("one", readBack["channel"], "param channel");
        Assert.AreEqual("two:three,four", readBack.GetParam("scenes"), "param scenes");
    }

    private void RemoveData() {
        TestDir.Remove(BridgeDirectory);
    }
}

} // end namespace
