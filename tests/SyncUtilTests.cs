/*
 * Tests SyncUtil's JSON status reports, with the data folder under the temporary cache path
 * cleared before and after each test. Records are saved through the channel and unlock-code
 * bridges. The JSON strings are then parsed back into JSONObject to count their entries and read
 * their fields.
 */
using System;
using System.IO;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Content;

namespace belmevel.Internal
{
    [QnDTestFixture]
    public class SyncUtilTests
    {
        private string dataDir;

        [QnDSetup]
        public void InitTester()
        {
            dataDir = TestDir.Fresh(Application.temporaryCachePath + "/data");
        }

        [QnDTearDown]
        public void WindUpTester()
        {
            TestDir.Remove(dataDir);
        }

        [QnDTest]
        public void SyncUtilTests_CurrentStatusJSON()
        {
            SyncUtil sync = new SyncUtil();
            sync.ChannelBridge.Save(new ChannelDBEntry { ID = "sync_C1", Name = "One" });
            sync.ChannelBridge.Save(new ChannelDBEntry { ID = "sync_C2", Name = "Two" });
            sync.UnlockCodeBridge.Save(new UnlockCodeDBEntry { ID = "sync_U1", Name = "code" });

            // With an ID, only that channel's record is reported, even though two are stored.
            JSONObject one = new JSONObject(sync.GenerateCurrentCacheStatusJSON("sync_C2"));
            Assert.That(one.Count, Is.EqualTo(1), "only the channel asked for: " + one.Print());
            Assert.That(one[0].GetField("name").str, Is.EqualTo("Two"), "its record");
            // With null, every stored channel is reported, here two.
            Assert.That(new JSONObject(sync.GenerateCurrentCacheStatusJSON(null)).Count, Is.EqualTo(2), "all channels for null");

            // The unlock-code report takes no filter and lists every stored code.
            JSONObject codes = new JSONObject(sync.GenerateCurrentUnlockCodeStatusJSON());
            Assert.That(codes.Count, Is.EqualTo(1), "all unlock codes: " + codes.Print());
            Assert.That(codes[0].GetField("name").str, Is.EqualTo("code"), "the unlock code's record");
        }

        [QnDTest]
        public void SyncUtilTests_ComparisonStatusJSON()
        {
            DateTime serverTime = new DateTime(2012, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            SyncUtil sync = new SyncUtil();
            // Stored 500 ms after the server's time, so the channel counts as up to date.
            sync.ChannelBridge.Save(new ChannelDBEntry { ID = "current", LastModified = serverTime.AddMilliseconds(500) });
            // Stored 1 s before the server's time, so it is cached but out of date.
            sync.ChannelBridge.Save(new ChannelDBEntry { ID = "outdated", LastModified = serverTime.AddSeconds(-1) });

            JSONObject status = new JSONObject(sync.GenerateComparisonCacheStatusJSON(
                new ChannelCacheInfo { ID = "current", LastModifiedTime = serverTime },
                new ChannelCacheInfo { ID = "outdated", LastModifiedTime = serverTime },
                new ChannelCacheInfo { ID = "new", LastModifiedTime = serverTime }));

            // There is one status per server channel, in argument order, whatever is stored
            // locally.
            Assert.That(status.Count, Is.EqualTo(3), "one status per server channel: " + status.Print());
            AssertStatus(status[0], "current", true, true);
            AssertStatus(status[1], "outdated", true, false);
            AssertStatus(status[2], "new", false, false);
            // Null server channels give an empty array.
            Assert.That(new JSONObject(sync.GenerateComparisonCacheStatusJSON(null)).Count, Is.EqualTo(0), "no server channels for null");
        }

        /// <summary>
        /// Checks one status object's id, cached and up_to_date fields.
        /// </summary>
        private static void AssertStatus(JSONObject status, string id, bool cached, bool upToDate)
        {
            Assert.That(status.GetField("id").str, Is.EqualTo(id), "id");
            Assert.That(status.GetField("cached").b, Is.EqualTo(cached), id + ": cached");
            Assert.That(status.GetField("up_to_date").b, Is.EqualTo(upToDate), id + ": up_to_date");
        }
    }
}
