/*
 * Keeps one upload logger per accepted analytics config, each a GameObject carrying an
 * AnalyticUploadBehaviour, and sends logs and user-profile updates to them. InitLoggers must run
 * first. It picks the accepted configs by name, destroys loggers that no config names any more,
 * and gives each remaining logger a factory that builds a MixpanelUploadOp from its config. It
 * also stores both config lists in PlayerPrefs so the GetPrevious methods can read them on a later
 * run. StartSession then turns uploading on. SendLog reaches only loggers that have a config and
 * filters by target names and checklists, while SetUserProperty reaches every logger.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenvoro;
using Zenvoro.Analytics;
using Zenvoro.Content.ARP;
using Zenvoro.Content.Cache;

namespace belmevel.Internal {
    //the app's analytics: a logger (an AnalyticUploadBehaviour) for each configured service, each uploading in Mixpanel's form to its config's ServerURL
    public class ARPlatformAnalytics : IAnalyticBridgeManager
    {
        /// <summary>
        /// PlayerPrefs keys under which SaveConfigs writes each config list as a JSON array and
        /// LoadConfigs reads it back.
        /// </summary>
        private const string PreviousClientConfigsKey = "belmevel.analytics.client";
        private const string PreviousBelmevelConfigsKey = "belmevel.analytics.belmevel";

        /// <summary>
        /// Created lazily on the first SharedInstance read, with no locking.
        /// </summary>
        private static ARPlatformAnalytics sharedInstance;

        /// <summary>
        /// Both dictionaries are keyed by config name. After InitLoggers, every key in
        /// loggerConfigs has a logger, and SendLog depends on that when it indexes loggers.
        /// </summary>
        private readonly Dictionary<string, AnalyticUploadBehaviour> loggers = new Dictionary<string, AnalyticUploadBehaviour>();
        private readonly Dictionary<string, AnalyticsConfig> loggerConfigs = new Dictionary<string, AnalyticsConfig>();
        /// <summary>
        /// Read only when DistinctIDFor runs, and that happens inside each upload factory call, so
        /// a user ID set after InitLoggers applies to upload ops built later.
        /// </summary>
        private string userID;
        private readonly ZenvoroAnalyticDeviceInfo deviceInfo = new ZenvoroAnalyticDeviceInfo();

        public static ARPlatformAnalytics SharedInstance
        {
            get { return sharedInstance ?? (sharedInstance = new ARPlatformAnalytics()); }
        }

        public event Action SessionStarted;

        private ARPlatformAnalytics()
        {
            // The per-install GUID kept in PlayerPrefs, so it is the same on every run. It is also
            // the distinct ID used when the user ID can't be.
            deviceInfo.DeviceID = ZenvoroVersion.GetUniqueInstallGUID();
            deviceInfo.DeviceModel = SystemInfo.deviceModel;
            deviceInfo.OperatingSystem = SystemInfo.operatingSystem;
        }

        #region Configs

        public AnalyticsConfig[] GetPreviousClientAnalyticConfigs()
        {
            // Returns null when nothing usable is stored; see LoadConfigs.
            return LoadConfigs(PreviousClientConfigsKey);
        }

        public AnalyticsConfig[] GetPreviousBelmevelAnalyticConfigs()
        {
            return LoadConfigs(PreviousBelmevelConfigsKey);
        }

        //the app names no analytics service of its own, so there are none to fall back on
        public AnalyticsConfig[] GetDefaultClientAnalyticConfigs(bool withDefaultChecklist)
        {
            return new AnalyticsConfig[0];
        }

        public AnalyticsConfig[] GetDefaultBelmevelAnalyticConfigs(bool withDefaultChecklist)
        {
            return new AnalyticsConfig[0];
        }

        public IAnalyticsTrackChecklist GetDefaultClientAnalyticChecklist()
        {
            // Null IDs become an empty list, and canTrackAll true lets every event through.
            return new AnalyticsTrackChecklist(null, true);
        }

        public IAnalyticsTrackChecklist GetDefaultBelmevelAnalyticChecklist()
        {
            return new AnalyticsTrackChecklist(null, true);
        }

        #endregion

        #region Loggers

        public IAnalyticBridge FindBridge(string name)
        {
            AnalyticUploadBehaviour logger;
            // A logger whose GameObject was destroyed compares equal to null through Unity's
            // overloaded ==, so it is reported as missing and GetOrNewBridge replaces it.
            return loggers.TryGetValue(name, out logger) && logger != null ? logger : null;
        }

        public IAnalyticBridge GetOrNewBridge(string name)
        {
            IAnalyticBridge bridge = FindBridge(name);
            if (bridge == null)
            {
                // The new GameObject is named after the logger and overwrites any destroyed entry
                // under the same key.
                AnalyticUploadBehaviour logger = new GameObject(name).AddComponent<AnalyticUploadBehaviour>();
                loggers[name] = logger;
                bridge = logger;
            }
            return bridge;
        }

        //one logger for each config, by its name; the loggers no config names any more go
        public void InitLoggers(AnalyticsConfig[] clientConfigs, AnalyticsConfig[] belmevelConfigs)
        {
            // Cleared first so that configs from an earlier call can't linger.
            loggerConfigs.Clear();
            List<AnalyticsConfig> configs = new List<AnalyticsConfig>();
            configs.AddRange(clientConfigs ?? new AnalyticsConfig[0]);
            configs.AddRange(belmevelConfigs ?? new AnalyticsConfig[0]);
            foreach (AnalyticsConfig config in configs)
            {
                // The first config with a given name wins. Null, nameless and later duplicate
                // configs are all skipped with the same warning.
                if (config == null || string.IsNullOrEmpty(config.Name) || loggerConfigs.ContainsKey(config.Name))
                {
                    Debug.LogWarning("Analytics config without a name of its own: no logger for it");
                }
                else if (config.Provider == null || config.Provider.ToLower() != "mixpanel")
                {
                    // Provider names are compared case-insensitively through ToLower, so
                    // "Mixpanel" and "MIXPANEL" are both accepted.
                    Debug.LogWarning("Analytics provider '" + config.Provider + "' is not supported: no logger for '" + config.Name + "'");
                }
                else
                {
                    loggerConfigs[config.Name] = config;
                }
            }

            // Loops over a copy of the keys, because removing entries while enumerating the
            // dictionary itself would throw.
            foreach (string name in new List<string>(loggers.Keys))
            {
                if (!loggerConfigs.ContainsKey(name))
                {
                    UnityEngine.Object.Destroy(loggers[name].gameObject);
                    loggers.Remove(name);
                }
            }
            foreach (AnalyticsConfig config in loggerConfigs.Values)
            {
                // A fresh local for each pass, so each lambda captures its own config rather than
                // a loop variable shared across passes.
                AnalyticsConfig loggerConfig = config;
                // The logger calls this factory when it needs an upload op, and the distinct ID is
                // worked out at that moment.
                GetOrNewBridge(config.Name).UploadOpFactoryFunc = (ILog log) => new MixpanelUploadOp(log, loggerConfig.ServerURL, loggerConfig.APIKey, loggerConfig.Token, DistinctIDFor(loggerConfig), deviceInfo, () => new WWWBridge());
            }

            // The lists are saved as given, including configs rejected above (only nulls are
            // dropped), so the next run reads back the same input.
            SaveConfigs(PreviousClientConfigsKey, clientConfigs);
            SaveConfigs(PreviousBelmevelConfigsKey, belmevelConfigs);
        }

        public void StartSession()
        {
            // Enables every logger that exists, then raises SessionStarted.
            foreach (AnalyticUploadBehaviour logger in loggers.Values)
            {
                logger.UploadingEnabled = true;
            }
            if (SessionStarted != null)
            {
                SessionStarted();
            }
        }

        #endregion

        #region Logging

        //queues the log in each logger whose checklist lets it through (or only in the named loggers)
        public void SendLog(ILog log, string[] toLoggerNames)
        {
            foreach (KeyValuePair<string, AnalyticsConfig> loggerConfig in loggerConfigs)
            {
                // A null name list targets every logger, and names must match exactly.
                if (toLoggerNames != null && Array.IndexOf(toLoggerNames, loggerConfig.Key) < 0)
                {
                    continue;
                }
                // A config with no checklist lets every event through.
                if (loggerConfig.Value.Checklist != null && !loggerConfig.Value.Checklist.CanTrack(log.EventName))
                {
                    continue;
                }
                loggers[loggerConfig.Key].Log(log);
            }
        }

        public void SetUserID(string toID)
        {
            userID = toID;
        }

        //queues a profile update in every logger; scope is the update's operation ("set" when none)
        public void SetUserProperty(string propertyName, string propertyValue, string propertyScope)
        {
            // An empty scope means Set. Any other scope is looked up by name, and an unknown one
            // stops here with a warning and sends nothing.
            MixpanelUpdateOperation operation = string.IsNullOrEmpty(propertyScope) ? MixpanelUpdateOperation.Set : MixpanelUpdateInstructions.OperationFromName(propertyScope);
            if (operation == MixpanelUpdateOperation.Unknown)
            {
                Debug.LogWarning("Unknown user property scope '" + propertyScope + "' for '" + propertyName + "'");
                return;
            }

            ILog log = MixpanelUpdateInstructions.CreateLog(operation, propertyName, propertyValue);
            // Goes to every logger, ignoring checklists and target names.
            foreach (AnalyticUploadBehaviour logger in loggers.Values)
            {
                logger.Log(log);
            }
        }

        #endregion

        //the user's ID where the config allows it, else this install's
        private string DistinctIDFor(AnalyticsConfig config)
        {
            // A null CanUseUserID counts as false. Even when it is true, an empty user ID falls
            // back to the device ID.
            return config.CanUseUserID == true && !string.IsNullOrEmpty(userID) ? userID : deviceInfo.DeviceID;
        }

        private static AnalyticsConfig[] LoadConfigs(string prefsKey)
        {
            JSONObject configsField = new JSONObject(PlayerPrefs.GetString(prefsKey, string.Empty));
            // Stored text that isn't a JSON array gives null rather than an empty array.
            if (!configsField.IsArray)
            {
                return null;
            }
            List<AnalyticsConfig> configs = new List<AnalyticsConfig>();
            for (int i = 0; i < configsField.Count; i++)
            {
                AnalyticsConfig config = AnalyticsConfig.FromJson(configsField[i]);
                // Entries that FromJson rejects are dropped, so the result can be shorter than the
                // stored array.
                if (config != null)
                {
                    configs.Add(config);
                }
            }
            return configs.ToArray();
        }

        private static void SaveConfigs(string prefsKey, AnalyticsConfig[] configs)
        {
            // A null list is written as an empty array and replaces whatever was stored before.
            JSONObject configsField = new JSONObject(JSONObject.Type.ARRAY);
            foreach (AnalyticsConfig config in configs ?? new AnalyticsConfig[0])
            {
                if (config != null)
                {
                    configsField.Add(config.ToJson());
                }
            }
            PlayerPrefs.SetString(prefsKey, configsField.Print());
            PlayerPrefs.Save();
        }
    }
}
