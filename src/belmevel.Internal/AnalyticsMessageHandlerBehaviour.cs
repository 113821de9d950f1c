/*
 * Bridges two event sources to the shared analytics service. While the component is enabled it
 * listens to MessageManager interaction requests and to ARPCoherentControllerManager log requests.
 * Both end in one handler that acts only on the "Analytics" category and turns its Log, SetUserID
 * and SetUserProperty methods into calls on ARPlatformAnalytics. Any other category or method name
 * is ignored.
 */
using System;
using Zenvoro.Analytics;
using Zenvoro.Content.ARP;
using UnityEngine;

namespace belmevel.Internal {
  public class AnalyticsMessageHandlerBehaviour : MonoBehaviour {

    #region Setup / Takedown Lifecycle

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps one subscription per enable cycle.
    /// Toggling the component therefore does not double-send logs, and a disabled component is not
    /// left attached to the shared singletons.
    /// </summary>
    private void OnEnable()
    {
      this.RegisterListeners();
    }

    private void OnDisable()
    {
      this.UnregisterListeners();
    }

    private void RegisterListeners() {
      MessageManager.SharedInstance.InteractionRequestReceivedEvent += this.OnInteractionRequestReceivedEvent;
      ARPCoherentControllerManager.SharedInstance.AnalyticsLogRequestEvent += this.OnAnalyticsLogRequestEvent;
    }

    private void UnregisterListeners() {
      MessageManager.SharedInstance.InteractionRequestReceivedEvent -= this.OnInteractionRequestReceivedEvent;
      ARPCoherentControllerManager.SharedInstance.AnalyticsLogRequestEvent -= this.OnAnalyticsLogRequestEvent;
    }

    #endregion

    #region Event Hooks

    // the page's AnalyticsLogRequestEvent does the job of Analytics/Log
    private void OnAnalyticsLogRequestEvent (string eventName, string message) {
      // Only two parameters are passed, so logs from this path never carry key:value params; the
      // null content name is not read by the handler.
      this.OnInteractionRequestReceivedEvent(this, null, "Analytics", "Log", new object[] { eventName, message });
    }

    private void OnInteractionRequestReceivedEvent (object callingObject, string contentName, string categoryName, string methodName, object[] parameters) {
      if (categoryName == "Analytics") {
        switch (methodName) {
          case "Log": {
              if (parameters != null && parameters.Length > 0) {
                // A ready-made ILog in the first slot is sent unchanged; anything else, such as a
                // plain string event name, falls through to build a new Log.
                ILog log = parameters[0] as ILog;
                if (log == null) {
                  // not an ILog - build one from the event name, message and key:value parameters
                  Log mutLog = new Log();
                  mutLog.EventName = parameters[0] == null ? String.Empty : parameters[0].ToString();
                  mutLog.Message = parameters.Length > 1 && parameters[1] != null ? parameters[1].ToString() : String.Empty;
                  mutLog.TimeStamp = DateTime.UtcNow;
                  if (parameters.Length > 2 && parameters[2] != null) {
                    // turn the string into key:value splits
                    String[] splits = parameters[2].ToString().Split(',');
                    foreach (String split in splits) {
                      if (String.IsNullOrEmpty(split)) {
                        continue;
                      }
                      // Each comma-separated segment is split at its first colon, and both sides
                      // are percent-decoded, so commas or colons inside a name or value must be
                      // escaped. Example: "level:3,mode:a%2Cb,flag," gives level=3, mode="a,b" and
                      // flag="", and skips the empty trailing segment; "t:1:2" gives t="1:2".
                      Int32 colonAt = split.IndexOf(':');
                      String name;
                      String val;
                      if (colonAt != -1) {
                        name = Uri.UnescapeDataString(split.Substring(0, colonAt));
                        val = Uri.UnescapeDataString(split.Substring(colonAt + 1));
                      } else {
                        // no split - just add the name with an empty value
                        name = Uri.UnescapeDataString(split);
                        val = String.Empty;
                      }
                      // Segments whose decoded name is empty, such as ":x", are dropped.
                      if (!String.IsNullOrEmpty(name)) {
                        mutLog.SetParam(name, val);
                      } 
                    }
                  }

                  // if we have an eventName, then use the progressive mutable Log and continue as ILog
                  if (!String.IsNullOrEmpty(mutLog.EventName)) {
                    log = mutLog;
                  }
                }

                // A built Log with an empty event name leaves log null, so nothing is sent even if
                // params were parsed.
                if (log != null) {
                  // get the name and the values and send to analytics
                  ARPlatformAnalytics.SharedInstance.SendLog(log, null);
                }
              }
            }
            break;
        case "SetUserID": {
              // Missing parameters, an empty array or a null first value all pass null to
              // SetUserID; any other first value is sent as its ToString().
              String userId = null;
              if (parameters != null) {
                userId  = parameters.Length > 0 && parameters[0] != null ? parameters[0].ToString() : null;
              }
              ARPlatformAnalytics.SharedInstance.SetUserID(userId);
            }
          break;
          case "SetUserProperty": {
            // Needs at least a name slot and a value slot. The value itself may be null, the third
            // slot (scope) is optional and null when absent, and an empty or null name stops the
            // call.
            if (parameters == null || parameters.Length < 2) {
              break;
            }
            String propertyName = parameters[0] == null ? null : parameters[0].ToString();
            String propertyValue = parameters[1] == null ? null : parameters[1].ToString();
            String propertyScope = parameters.Length > 2 && parameters[2] != null ? parameters[2].ToString() : null;
            if (String.IsNullOrEmpty(propertyName)) {
              break;
            }

            ARPlatformAnalytics.SharedInstance.SetUserProperty(propertyName, propertyValue, propertyScope);
          }
            break;
        }
      }
    }

    #endregion
  }
}
