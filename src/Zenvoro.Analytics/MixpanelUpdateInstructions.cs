using System;
using System.Collections.Generic;
using System.Globalization;

namespace Zenvoro.Analytics {
    //a Mixpanel profile update, queued as a log named by its operation ("$set", "$union", ...) with the properties as params
    public class MixpanelUpdateInstructions : IMixpanelUpdateInstructions {
        public MixpanelUpdateInstructions(ILog log) {
            // Only an event name starting with "$" is read as an operation. Any other log stays
            // Unknown and is uploaded as a tracked event.
            Operation = log.EventName != null && log.EventName.StartsWith("$") ? OperationFromName(log.EventName) : MixpanelUpdateOperation.Unknown;
            Time = log.TimeStamp;
            Vals = new Dictionary<string, object>();
            foreach (KeyValuePair<string, string> param in log.Params) {
                double number;
                // For $add, values are parsed with the invariant culture, so "2.5" becomes 2.5
                // whatever the device's locale. Values that don't parse stay strings.
                if (Operation == MixpanelUpdateOperation.Add && double.TryParse(param.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) {
                    Vals[param.Key] = number;
                } else if (Operation == MixpanelUpdateOperation.Union) {
                    // $union takes a list per property, but a log holds one string per key, so
                    // each value goes as a one-item array.
                    Vals[param.Key] = new string[] { param.Value };
                } else {
                    Vals[param.Key] = param.Value;
                }
            }
        }

        public MixpanelUpdateOperation Operation {get; private set;}
        public Dictionary<string, object> Vals {get; private set;}
        public string IP {get { return null; }}
        public DateTime? Time {get; private set;}
        public bool IgnoreTime {get { return false; }}

        //the operation's key in a Mixpanel update: $set, $set_once, $add, $append, $union, $unset, $delete
        public static string OperationName(MixpanelUpdateOperation operation) {
            // Only SetOnce needs its underscore. The others are "$" plus the lowercased name, e.g.
            // Union gives "$union".
            return operation == MixpanelUpdateOperation.SetOnce ? "$set_once" : "$" + operation.ToString().ToLowerInvariant();
        }

        //"union", "$union", "set_once", ... (any case); Unknown for anything else
        public static MixpanelUpdateOperation OperationFromName(string name) {
            MixpanelUpdateOperation operation;
            // "$set_once" becomes "setonce", which parses case-blind to SetOnce. IsDefined rejects
            // numeric strings that Enum.TryParse would accept as a value with no member.
            if (name == null || !Enum.TryParse(name.TrimStart('$').Replace("_", ""), true, out operation) || !Enum.IsDefined(typeof(MixpanelUpdateOperation), operation)) {
                return MixpanelUpdateOperation.Unknown;
            }
            return operation;
        }

        //the log that queues an update of one property
        public static ILog CreateLog(MixpanelUpdateOperation operation, string propertyName, string propertyValue) {
            Log log = new Log();
            log.EventName = OperationName(operation);
            log.TimeStamp = DateTime.UtcNow;
            log.SetParam(propertyName, propertyValue);
            return log;
        }
    }
}
