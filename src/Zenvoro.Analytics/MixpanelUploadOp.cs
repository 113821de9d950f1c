/*
 * Sends one log to a Mixpanel server as one HTTP request. The constructor stores the log and
 * assigns curOp the UploadLogic enumerator. That enumerator reads the log through
 * MixpanelUpdateInstructions: a log that names a profile operation becomes an /engage body, and
 * any other log becomes a /track event body. The body is wrapped in a JSON array and sent through
 * a bridge from the factory. The enumerator then yields until the bridge is done. An empty server
 * URL or a bridge error ends the operation with an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using Zenvoro.Content.Cache;

namespace Zenvoro.Analytics {
    //uploads one log in Mixpanel's HTTP form: an event to {serverUrl}/track, a profile update to {serverUrl}/engage
    public class MixpanelUploadOp : AnalyticUploadOp {
        private ILog log;

        public MixpanelUploadOp(ILog log, string serverUrl, string apiKey, string token, string distinctID, ZenvoroAnalyticDeviceInfo deviceInfo, WebBridgeFactoryDelegate webFactoryFunc) {
            this.log = log;
            // UploadLogic is an iterator, so none of its body runs here; the URL check and the
            // request wait for the first advance of curOp.
            curOp = UploadLogic(serverUrl, apiKey, token, distinctID, deviceInfo, webFactoryFunc);
        }

        public override ILog Log {
            get { return log; }
        }

        private IEnumerator UploadLogic(string serverUrl, string apiKey, string token, string distinctID, ZenvoroAnalyticDeviceInfo deviceInfo, WebBridgeFactoryDelegate webFactoryFunc) {
            // Thrown on the first advance of the enumerator, not by the constructor.
            if (string.IsNullOrEmpty(serverUrl)) {
                throw new Exception("No server URL provided");
            }

            MixpanelUpdateInstructions update = new MixpanelUpdateInstructions(log);
            string url;
            object body;
            // Unknown covers names without a leading '$' and '$' names that match no operation, so
            // "$custom" is sent to /track as an ordinary event.
            if (update.Operation == MixpanelUpdateOperation.Unknown) {
                url = serverUrl.TrimEnd('/') + "/track";
                body = TrackBody(token, distinctID, deviceInfo);
            } else {
                url = serverUrl.TrimEnd('/') + "/engage";
                body = EngageBody(update, token, distinctID);
            }

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers["Content-Type"] = "application/json";
            if (!string.IsNullOrEmpty(apiKey)) {
                // Basic auth uses the API key as the user name with an empty password, so the
                // encoded text is the key followed by ':'.
                headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(apiKey + ":"));
            }

            IDownloadCacheWebBridge www = webFactoryFunc();
            // Even a single body goes out as a one-element JSON array.
            www.Start(url, Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new object[] { body })), headers);
            while (!www.IsDone) {
                curProgress = www.UploadProgress;
                // Each yield hands control back while the request runs, and curProgress follows
                // the upload progress.
                yield return false;
            }
            if (!string.IsNullOrEmpty(www.Error)) {
                throw new Exception("Failed to upload log '" + log.ID + "' to '" + url + "'\nError: " + www.Error);
            }
        }

        private Dictionary<string, object> TrackBody(string token, string distinctID, ZenvoroAnalyticDeviceInfo deviceInfo) {
            Dictionary<string, object> properties = new Dictionary<string, object>();
            properties["token"] = token;
            properties["distinct_id"] = distinctID;
            properties["$insert_id"] = log.ID;
            if (log.TimeStamp != null) {
                // Unix time in whole seconds; ToUniversalTime treats a timestamp of Unspecified
                // kind as local time.
                properties["time"] = new DateTimeOffset(log.TimeStamp.Value.ToUniversalTime()).ToUnixTimeSeconds();
            }
            if (!string.IsNullOrEmpty(log.Message)) {
                properties["message"] = log.Message;
            }
            if (log.Value != null) {
                properties["value"] = log.Value;
            }
            if (log.Duration != null) {
                properties["duration"] = log.Duration.Value.TotalSeconds;
            }
            if (deviceInfo != null) {
                properties["$os"] = deviceInfo.OperatingSystem;
                properties["$model"] = deviceInfo.DeviceModel;
            }
            // Params are copied last, so a param named "token", "time" or "$os" overwrites the
            // value set above.
            foreach (KeyValuePair<string, string> param in log.Params) {
                properties[param.Key] = param.Value;
            }

            Dictionary<string, object> body = new Dictionary<string, object>();
            body["event"] = log.EventName;
            body["properties"] = properties;
            return body;
        }

        private static Dictionary<string, object> EngageBody(IMixpanelUpdateInstructions update, string token, string distinctID) {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["$token"] = token;
            body["$distinct_id"] = distinctID;
            if (update.Time != null) {
                // Engage time is in milliseconds, while TrackBody sends seconds.
                body["$time"] = new DateTimeOffset(update.Time.Value.ToUniversalTime()).ToUnixTimeMilliseconds();
            }

            object vals = update.Vals;
            // Unset sends only the property names as an array, and Delete sends an empty string.
            // Every other operation sends Vals, which MixpanelUpdateInstructions has already
            // typed: numbers for Add, one-element arrays for Union.
            if (update.Operation == MixpanelUpdateOperation.Unset) {
                vals = update.Vals.Keys.ToArray();
            } else if (update.Operation == MixpanelUpdateOperation.Delete) {
                vals = string.Empty;
            }
            // The key is the operation's '$' name: Unset gives "$unset" and SetOnce gives
            // "$set_once".
            body[MixpanelUpdateInstructions.OperationName(update.Operation)] = vals;
            return body;
        }
    }
}
