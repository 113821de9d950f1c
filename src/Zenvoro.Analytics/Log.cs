/*
 * Holds one analytics entry: an ID, event name, message, optional value, timestamp and duration,
 * plus a string-to-string parameter map. The parameterless constructor gives each log a new GUID
 * string as its ID, and the accessors below all read and write that one map.
 */
using System;
using System.Collections.Generic;

namespace Zenvoro.Analytics {
    public class Log : ILog {
        private Dictionary<string, string> logParams = new Dictionary<string, string>();

        public Log() : this(Guid.NewGuid().ToString()) {
        }

        public Log(string id) {
            ID = id;
        }

        public string ID {get; set;}

        public string EventName {get; set;}

        public string Message {get;set;}

        public int? Value {get; set;}


        public DateTime? TimeStamp {get; set;}
        public TimeSpan? Duration {get; set;}


        public Dictionary<string, string> Params {
            get { return logParams; }
            // Assigning null stores a new empty map instead, so ParamsCount and the accessors
            // never meet a null map.
            set { logParams = value ?? new Dictionary<string, string>(); }
        }

        public int ParamsCount {
            get { return logParams.Count; }
        }

        public bool HasParam(string forKey) {
            return logParams.ContainsKey(forKey);
        }

        public string GetParam(string forKey) {
            string val;
            // A missing key gives null rather than an exception, and so does a key stored with a
            // null value; HasParam tells the two apart.
            return logParams.TryGetValue(forKey, out val) ? val : null;
        }

        public void SetParam(string key, string val) {
            // Adds the key or overwrites its value; a null key throws, as Dictionary does.
            logParams[key] = val;
        }

        public bool RemoveParam(string key) {
            return logParams.Remove(key);
        }

        public void ClearParams() {
            logParams.Clear();
        }


        //param indexer
        public string this[string paramKey] {
            get { return GetParam(paramKey); }
            set { SetParam(paramKey, value); }
        }
    }
}
