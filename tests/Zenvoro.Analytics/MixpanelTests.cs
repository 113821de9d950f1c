using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using eldalio.Tests;
using NUnit.Framework;
using Zenvoro.Content.Cache;

namespace Zenvoro.Analytics.Tests {
/// <summary>
/// A user property update, as the page or MixpanelPushBehaviour sets it, goes to Mixpanel's /engage.
/// </summary>
[QnDTestFixture]
public class MixpanelTests {

    // Keeps what the upload hands it and answers at once.
    private class RecordingWebBridge : IDownloadCacheWebBridge {
        /// <summary>
        /// Set by Start; Started, IsDone and Progress all follow from it.
        /// </summary>
        public string Url { get; private set; }
        public byte[] PostData { get; private set; }
        public Dictionary<string, string> Headers { get; private set; }
        public bool Started { get { return Url != null; } }
        /// <summary>
        /// Done as soon as Start is called, so the upload finishes without waiting frames.
        /// </summary>
        public bool IsDone { get { return Started; } }
        public string Error { get { return null; } }
        public float Progress { get { return IsDone ? 1f : 0f; } }
        public float UploadProgress { get { return Progress; } }
        public int Size { get { return 0; } }
        public int BytesDownloaded { get { return 0; } }
        /// <summary>
        /// A 200 with body "1", which the upload takes as success.
        /// </summary>
        public string Text { get { return "1"; } }
        public byte[] Bytes { get { return Encoding.UTF8.GetBytes(Text); } }
        public Dictionary<string, string> ResponseHeaders { get { return new Dictionary<string, string>(); } }
        public int StatusCode { get { return 200; } }
        public void Start(string url) { Start(url, null, null); }
        public void Start(string url, byte[] postData, Dictionary<string, string> headers) {
            Url = url;
            PostData = postData;
            Headers = headers;
        }
    }

    [QnDTest]
    public void MixpanelTest_UserPropertyUpdateBody() {
        // A union on a list property with one value.
        ILog log = MixpanelUpdateInstructions.CreateLog(MixpanelUpdateInstructions.OperationFromName("union"), "$android_devices", "device-token");
        var web = new RecordingWebBridge();
        // The bridge factory hands back the recorder, so the request is kept instead of sent.
        var op = new MixpanelUploadOp(log, "http://analytics.test/uploads/client/", "KEY", "TOKEN", "user-1", null, () => web);
        // Runs to the end in one go, since the recorder is done as soon as it is started.
        while (op.MoveNext()) { }

        Assert.Null(op.Error, "We expect the upload to finish without error");
        // engage is appended to the base URL, which already ends in a slash.
        Assert.AreEqual("http://analytics.test/uploads/client/engage", web.Url, "We expect a profile update to go to /engage");
        Assert.AreEqual("application/json", web.Headers["Content-Type"], "Content-Type");
        // The API key is the user with an empty password: "KEY:" encodes to "S0VZOg==".
        Assert.AreEqual("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("KEY:")), web.Headers["Authorization"], "We expect the API key as the user of the request");

        using (JsonDocument doc = JsonDocument.Parse(web.PostData)) {
            Assert.AreEqual(JsonValueKind.Array, doc.RootElement.ValueKind, "We expect a list of updates");
            Assert.AreEqual(1, doc.RootElement.GetArrayLength(), "We expect one update");
            JsonElement update = doc.RootElement[0];
            Assert.AreEqual("TOKEN", update.GetProperty("$token").GetString(), "$token");
            Assert.AreEqual("user-1", update.GetProperty("$distinct_id").GetString(), "$distinct_id");
            // $time is the log's time stamp in Unix milliseconds.
            Assert.AreEqual(new DateTimeOffset(log.TimeStamp.Value).ToUnixTimeMilliseconds(), update.GetProperty("$time").GetInt64(), "$time");
            JsonElement devices = update.GetProperty("$union").GetProperty("$android_devices");
            // $union takes a list even for one value.
            Assert.AreEqual(JsonValueKind.Array, devices.ValueKind, "We expect $union to take a list");
            Assert.AreEqual(1, devices.GetArrayLength(), "We expect one value in the list");
            Assert.AreEqual("device-token", devices[0].GetString(), "We expect the property's value in the list");
            Assert.False(update.TryGetProperty("event", out _), "We don't expect an update to be sent as an event");
        }
    }
}

} // end namespace
