using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using belmevel.Internal;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Analytics;

namespace Zenvoro.Logging {
/// <summary>
/// ARPlatformAnalytics makes a logger for each analytics config of the landing-page answer, and SendLog
/// queues a log in those whose checklist lets it through.
/// </summary>
[QnDTestFixture]
public class LoggerTests {

    private const string ClientLoggerName = "loggertests_client";
    private const string BelmevelLoggerName = "loggertests_belmevel";

    /// <summary>
    /// A logger's queue is read from temporaryCachePath/a/&lt;logger name&gt;.
    /// </summary>
    private static string LoggerDirectory(string name) {
        return string.Format("{0}/a/{1}", Application.temporaryCachePath, name);
    }

    // The IDs of the logs queued in a logger's log.log.
    private static List<string> QueuedLogIDs(string name) {
        string path = LoggerDirectory(name) + "/log.log";
        if (!File.Exists(path)) {
            return new List<string>();
        }
        // Each non-empty line of log.log holds one JSON log. Blank lines, such as a trailing one,
        // are skipped.
        return File.ReadAllLines(path).Where(line => line.Length > 0).Select(line => JsonSerializer.Deserialize<Log>(line).ID).ToList();
    }

    private static AnalyticsConfig Config(string json) {
        return AnalyticsConfig.FromJson(new JSONObject(json));
    }

    [QnDSetup]
    public void InitTester() {
        RemoveData();
    }

    [QnDTearDown]
    public void WindUpTester() {
        // The shared instance outlives this test, so it is given no configs before the logger
        // folders are removed.
        ARPlatformAnalytics.SharedInstance.InitLoggers(null, null);
        RemoveData();
    }

    [QnDTest]
    public void LoggerTest_InitLoggersThenSendLog() {
        var clientConfig = Config("{\"provider\":\"mixpanel\",\"name\":\"" + ClientLoggerName + "\",\"token\":\"T1\",\"server_url\":\"http://analytics.test/client\",\"checklist\":[\"ChannelLoaded\"]}");
        var belmevelConfig = Config("{\"provider\":\"mixpanel\",\"name\":\"" + BelmevelLoggerName + "\",\"token\":\"T2\",\"server_url\":\"http://analytics.test/belmevel\"}");

        // Client configs go in the first argument and belmevel configs in the second.
        ARPlatformAnalytics.SharedInstance.InitLoggers(new[] { clientConfig }, new[] { belmevelConfig });

        Assert.NotNull(ARPlatformAnalytics.SharedInstance.FindBridge(ClientLoggerName), "After InitLoggers we expect a logger for the client config");
        Assert.NotNull(ARPlatformAnalytics.SharedInstance.FindBridge(BelmevelLoggerName), "After InitLoggers we expect a logger for the belmevel config");

        var listed = new Log("listedLog");
        listed.EventName = "ChannelLoaded";
        ARPlatformAnalytics.SharedInstance.SendLog(listed, null);

        var unlisted = new Log("unlistedLog");
        unlisted.EventName = "SceneLoaded";
        ARPlatformAnalytics.SharedInstance.SendLog(unlisted, null);

        // The client checklist names only ChannelLoaded, so the SceneLoaded log is kept out of its
        // queue.
        Assert.AreEqual(new[] { "listedLog" }, QueuedLogIDs(ClientLoggerName).ToArray(), "We expect the client logger to queue only the log its checklist names");
        // A config without a checklist lets every log through. The IDs stay in the order they were
        // sent.
        Assert.AreEqual(new[] { "listedLog", "unlistedLog" }, QueuedLogIDs(BelmevelLoggerName).ToArray(), "We expect the belmevel logger, with no checklist, to queue both logs");
    }

    [QnDTest]
    public void LoggerTest_InitLoggersKeepsConfigsForNextStart() {
        var clientConfig = Config("{\"provider\":\"mixpanel\",\"name\":\"" + ClientLoggerName + "\",\"api_key\":\"K1\",\"token\":\"T1\",\"server_url\":\"http://analytics.test/client\",\"can_use_user_id\":true,\"checklist\":[\"ChannelLoaded\"]}");

        ARPlatformAnalytics.SharedInstance.InitLoggers(new[] { clientConfig }, null);
        // The configs of the last InitLoggers call are kept, so the next start can use them.
        AnalyticsConfig[] previous = ARPlatformAnalytics.SharedInstance.GetPreviousClientAnalyticConfigs();

        Assert.NotNull(previous, "We expect the configs of the last InitLoggers to be kept");
        Assert.AreEqual(1, previous.Length, "We expect the one client config back");
        Assert.AreEqual(new object[] { "mixpanel", ClientLoggerName, "K1", "T1", "http://analytics.test/client", true },
            new object[] { previous[0].Provider, previous[0].Name, previous[0].APIKey, previous[0].Token, previous[0].ServerURL, previous[0].CanUseUserID },
            "We expect the config's fields back");
        // The checklist must come back with the same filter, not just the same names.
        Assert.True(previous[0].Checklist.CanTrack("ChannelLoaded") && !previous[0].Checklist.CanTrack("SceneLoaded"), "We expect the config's checklist back");
    }

    private void RemoveData() {
        // Both logger folders are removed, so logs queued by an earlier run never reach
        // QueuedLogIDs.
        TestDir.Remove(LoggerDirectory(ClientLoggerName), LoggerDirectory(BelmevelLoggerName));
    }
}

} // end namespace
