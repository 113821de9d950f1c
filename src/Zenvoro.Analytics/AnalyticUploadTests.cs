/*
 * Tests that an AnalyticUploadBehaviour caches logs to disk, then uploads them one at a time
 * through mock upload operations the test finishes or fails by hand. The bridge is built with a
 * log limit of 2, a concurrency cap of 1 and uploading off, so three logs pile up on disk before
 * any upload starts. The factory callback adds each new op to a shared list. The failed and
 * uploaded event handlers remove that op by ID and record which log and outcome arrived. The test
 * then repeats one cycle: trigger, poll up to five frames, assert, reset the recorded event.
 */
using System.IO;
using System.Collections;
using eldalio.Tests;

using NUnit.Framework;
using UnityEngine;
using Zenvoro.Analytics;

using Object = UnityEngine.Object;

using Debug = UnityEngine.Debug;
using System.Collections.Generic;

namespace Zenvoro.Analytics {

[QnDTestFixture]
public class AnalyticUploadTests {
	
    /// <summary>
    /// Installs UploadLogic as the inherited curOp in the constructor, so the operation stays
    /// pending until the test calls Finish or MockError. The test expects the exception thrown on
    /// error to reach the bridge as a LogUploadFailedEvent.
    /// </summary>
    private class MockAnalyticUploadOp: AnalyticUploadOp {
        public MockAnalyticUploadOp(ILog log) {
            this.log = log;
            curOp = UploadLogic();
        }

        private ILog log;

        public override ILog Log {
            get { return this.log; }
        }

        private IEnumerator UploadLogic() {
            // Yields false on every step until PerformFinish sets canFinish, which leaves the op
            // in flight across frames while the test inspects state.
            while (!canFinish) { yield return false; }
            // A null or empty message counts as success, so MockError("") behaves like Finish.
            if (!string.IsNullOrEmpty(errorMsg)) {
                throw new System.Exception(errorMsg);
            }
        }

        private bool canFinish = false;
        private string errorMsg = null;

        public void Finish() {
            PerformFinish(null);
        }

        public void MockError(string errorMsg) {
            PerformFinish(errorMsg);
        }

        /// <summary>
        /// Sets the message together with the flag, so the coroutine sees the final outcome on its
        /// next step.
        /// </summary>
        private void PerformFinish(string errorMsg) {
            canFinish = true;
            this.errorMsg = errorMsg;
        }
    }

    private string UploaderBridgeName { get { return "mock"; } }

    private GameObject bridgeGO;

    private string UploaderCacheDirectory {
        get { return string.Format("{0}/a/{1}", Application.temporaryCachePath, UploaderBridgeName); }
    }

    /// <summary>
    /// The live log file that incoming logs are written to.
    /// </summary>
    private string UploaderCacheLogFilePath {
        get { return string.Format("{0}/{1}", UploaderCacheDirectory, "log.log"); }
    }

    /// <summary>
    /// Path of a batch file moved aside for upload; forIndex 1 gives ".../a/mock/log1.log".
    /// </summary>
    private string GetUploaderUploadLogFilePath(int forIndex) {
        return string.Format("{0}/{1}", UploaderCacheDirectory, string.Format("log{0}.log", forIndex));
    }

    [QnDSetup]
    public void InitTester() {
        RegisterListeners();
        // Clears leftovers from an earlier run, because the test asserts that no cache directory
        // exists at its start.
        RemoveData();
    }

    [QnDTearDown]
    public void WindUpTester() {
        UnregisterListeners();
        // The null check covers a test that failed before CreateMockBridge ran.
        if (bridgeGO != null) Object.DestroyImmediate(bridgeGO);
        RemoveData();
    }

    [QnDTest]
    public IEnumerator UploadTest_CachingFiles() {
        var ops = new List<MockAnalyticUploadOp>();

        Assert.False(Directory.Exists(UploaderCacheDirectory), "Should not have a cache directory at test start");

        // Arguments are a log limit of 2, an upload cap of 1 and uploading disabled, so the three
        // Log calls below only touch disk.
        var bridge = CreateMockBridge(
            2,
            1,
            false,
            (ILog cb_log) => {
                var op = new MockAnalyticUploadOp(cb_log);
                ops.Add(op);
                return op;
	        }
        );

        // eventLog and eventLogState hold the last event seen; null state means no event since the
        // last resetEventState, which the wait loops poll for.
        ILog eventLog = null;
	    int? eventLogState = null;
	    var resetEventState = new System.Action(()=>{
	        eventLog = null;
	        eventLogState = null;
	    });
	    const int LOG_STATE_FAILED = 0, LOG_STATE_UPLOADED = 1;

        // Removing the finished op keeps ops limited to in-flight uploads, so ops.Count == 0 means
        // the next op has not been created yet. If no op matches, FindIndex gives -1 and RemoveAt
        // throws.
        bridge.LogUploadFailedEvent += (cb_bridge, cb_log, cb_error) => {
            eventLog = cb_log;
            eventLogState = LOG_STATE_FAILED;
            ops.RemoveAt(ops.FindIndex((op)=>{ return op.ID == cb_log.ID; }));
        };

        bridge.LogUploadedEvent += (cb_bridge, cb_log) => {
            eventLog = cb_log;
            eventLogState = LOG_STATE_UPLOADED;
            ops.RemoveAt(ops.FindIndex((op)=>{ return op.ID == cb_log.ID; }));
        };

	    Assert.NotNull(bridge, "Should have created a bridge at test start");
	    
        var log1 = new Log("testLog1");
        log1.Message = "log1";

        var log2 = new Log("testLog2");
        log2.Message = "log2";

        var log3 = new Log("testLog3");
        log3.Message = "log3";

        // After the first log only log.log should exist; no batch file is expected yet.
        bridge.Log(log1);
        {
            Assert.AreEqual(UploaderCacheDirectory, bridge.RootDirectory, "We expect our test directory to match our bridge directory");

            Assert.True(Directory.Exists(UploaderCacheDirectory), "After logging 1, we expect it to have created a cache directory");
            Assert.True(File.Exists(UploaderCacheLogFilePath), "After logging 1, we expect it to have created the log file @: " + UploaderCacheLogFilePath);
            Assert.False(File.Exists(GetUploaderUploadLogFilePath(1)), "After logging 1, we don't expect it to have created an upload file @: " + GetUploaderUploadLogFilePath(1));
        }

        bridge.Log(log2);
        {
            Assert.True(Directory.Exists(UploaderCacheDirectory), "After logging 2, we expect it to have created a cache directory");
            Assert.True(File.Exists(UploaderCacheLogFilePath), "After logging 2, we expect it to have created the log file @: " + UploaderCacheLogFilePath);
            Assert.False(File.Exists(GetUploaderUploadLogFilePath(1)), "After logging 2, we don't expect it to have created an upload file @: " + GetUploaderUploadLogFilePath(1));
        }

        // The limit of 2 is already reached, so the third log is expected to produce log1.log, a
        // batch split off from the live file.
        bridge.Log(log3);
        {
            Assert.True(Directory.Exists(UploaderCacheDirectory), "After logging 3, we expect it to have created a cache directory");
            Assert.True(File.Exists(UploaderCacheLogFilePath), "After logging 3, we expect it to have created the log file @: " + UploaderCacheLogFilePath);
            Assert.True(File.Exists(GetUploaderUploadLogFilePath(1)), "After logging 3, we expect it to have created an upload file @: " + GetUploaderUploadLogFilePath(1));
        }

        // Enabling uploading lets the bridge start creating ops through the factory callback.
        bridge.UploadingEnabled = true;
        {
            // Polls until an op appears or five frames pass. For example, starting at frame 100
            // the deadline is 105 and the loop exits by then, so a stall shows up as an assertion
            // failure rather than a hang.
            int _attemptedWaitFrames = Time.frameCount + 5;
            while (ops.Count == 0 && Time.frameCount - _attemptedWaitFrames < 0) yield return false;
        }
        {
            Assert.AreEqual(1, ops.Count, "After enabling uploading we expect to be uploading one entry");
            Assert.AreEqual("testLog1", ops[0].ID, "After enabling uploading we expect to be uploading the first log");
        }
        // Forces the first upload to throw, which should fire the failed event for testLog1 and
        // leave it queued for a retry.
        ops[0].MockError("because it's my first time...");
        {
            int _attemptedWaitFrames = Time.frameCount + 5;
            while (eventLogState == null && Time.frameCount - _attemptedWaitFrames < 0) yield return false;
        }
        {
            Assert.True(eventLogState != null, "After letting the first upload fail, we expect to have received an event");
	        Assert.AreEqual(LOG_STATE_FAILED, eventLogState, "After letting the first upload fail, we expect to have received an 'uploadfailed' event");
	        Assert.NotNull(eventLog, "After letting the first upload fail, we expect to have received a reference to a log");
	        Assert.AreEqual("testLog1", eventLog.ID, "After letting the first upload fail, we expect to have received the correct log");
	        // Reset so the next event wait blocks until a new event arrives instead of seeing this
	        // one.
	        resetEventState();
        }
        {
            int _attemptedWaitFrames = Time.frameCount + 5;
            while (ops.Count == 0 && Time.frameCount - _attemptedWaitFrames < 0) yield return false;
        }
        {
            // The same ID coming back shows that a failed upload is retried before later logs.
            Assert.AreEqual(1, ops.Count, "After letting the first upload fail, we expect to be uploading one entry");
            Assert.AreEqual("testLog1", ops[0].ID, "After letting the first upload fail, we expect to be reuploading the previous entry");
        }
        ops[0].Finish();
        {
            int _attemptedWaitFrames = Time.frameCount + 5;
            while (eventLogState == null && Time.frameCount - _attemptedWaitFrames < 0) yield return false;
        }
        {
            Assert.True(eventLogState != null, "After letting the first upload finish, we expect to have received an event");
	        Assert.AreEqual(LOG_STATE_UPLOADED, eventLogState, "After letting the first upload finish, we expect to have received an 'uploaded' event");
	        Assert.NotNull(eventLog, "After letting the first upload finish, we expect to have received a reference to a log");
	        Assert.AreEqual("testLog1", eventLog.ID, "After letting the first upload finish, we expect to have received the correct log");
	        resetEventState();
        }
        {
            int _attemptedWaitFrames = Time.frameCount + 5;
            while (ops.Count == 0 && Time.frameCount - _attemptedWaitFrames < 0) yield return false;
        }
        {
            // With the cap at 1, the next log's op only appears after the previous one reports.
            Assert.AreEqual(1, ops.Count, "After letting the first upload finish, we expect to be uploading one entry");
            Assert.AreEqual("testLog2", ops[0].ID, "After letting the first upload finish, we expect to be uploading the next entry");
        }
        ops[0].Finish();
        {
            int _attemptedWaitFrames = Time.frameCount + 5;
            while (eventLogState == null && Time.frameCount - _attemptedWaitFrames < 0) yield return false;
        }
        {
            Assert.True(eventLogState != null, "After letting the second upload finish, we expect to have received an event");
	        Assert.AreEqual(LOG_STATE_UPLOADED, eventLogState, "After letting the second upload finish, we expect to have received an 'uploaded' event");
	        Assert.NotNull(eventLog, "After letting the second upload finish, we expect to have received a reference to a log");
	        Assert.AreEqual("testLog2", eventLog.ID, "After letting the second upload finish, we expect to have received the correct log");
	        resetEventState();
        }
        {
            int _attemptedWaitFrames = Time.frameCount + 5;
            while (ops.Count == 0 && Time.frameCount - _attemptedWaitFrames < 0) yield return false;
        }
        {
            Assert.AreEqual(1, ops.Count, "After letting the second upload finish, we expect to be uploading one entry");
            Assert.AreEqual("testLog3", ops[0].ID, "After letting the second upload finish, we expect to be uploading the next entry");
        }
        {
	        // While testLog3 uploads, the live file is expected gone and its content held in
	        // log1.log.
	        Assert.False(File.Exists(UploaderCacheLogFilePath), "After letting the second upload finish, we expect it to have moved the log file @: " + UploaderCacheLogFilePath);
            Assert.True(File.Exists(GetUploaderUploadLogFilePath(1)), "After letting the second upload finish, we expect it to have moved the log file to: " + GetUploaderUploadLogFilePath(1));
        }
        ops[0].Finish();
        {
            int _attemptedWaitFrames = Time.frameCount + 5;
            while (eventLogState == null && Time.frameCount - _attemptedWaitFrames < 0) yield return false;
        }
        {
            Assert.True(eventLogState != null, "After letting the third upload finish, we expect to have received an event");
	        Assert.AreEqual(LOG_STATE_UPLOADED, eventLogState, "After letting the third upload finish, we expect to have received an 'uploaded' event");
	        Assert.NotNull(eventLog, "After letting the third upload finish, we expect to have received a reference to a log");
	        Assert.AreEqual("testLog3", eventLog.ID, "After letting the third upload finish, we expect to have received the correct log");
	        resetEventState();
        }

        // Once all three uploads succeed, no cached file should remain.
        Assert.False(File.Exists(UploaderCacheLogFilePath), "After letting the second upload finish, we expect it to have moved the log file @: " + UploaderCacheLogFilePath);
        Assert.False(File.Exists(GetUploaderUploadLogFilePath(1)), "After letting the second upload finish, we expect it to have moved the log file to: " + GetUploaderUploadLogFilePath(1));
        
    }

    private void RegisterListeners() {}

    private void UnregisterListeners() {}

    /// <summary>
    /// Recursive delete removes the batch files along with the directory.
    /// </summary>
    private void RemoveData() {
        if (Directory.Exists(UploaderCacheDirectory)) {
            Directory.Delete(UploaderCacheDirectory, true); 
        }
    }

    /// <summary>
    /// Stores the GameObject in bridgeGO so WindUpTester can destroy it. The settings are applied
    /// after AddComponent, before the caller subscribes to events or logs anything.
    /// </summary>
    private AnalyticUploadBehaviour CreateMockBridge(int maxLogCount, int concurrentUploadCap, bool uploadingEnabled, UploadOpFactoryDelegate uploadFactoryCB) {
        var go = bridgeGO = new GameObject(UploaderBridgeName);
        var uploadBridge = go.AddComponent<AnalyticUploadBehaviour>();

        uploadBridge.MaxLoggerLogCount   = maxLogCount;
        uploadBridge.ConcurrentUploadCap = concurrentUploadCap;
        uploadBridge.UploadingEnabled    = uploadingEnabled;

        uploadBridge.UploadOpFactoryFunc = uploadFactoryCB;

        return uploadBridge;
    }
}

} // end namespace
