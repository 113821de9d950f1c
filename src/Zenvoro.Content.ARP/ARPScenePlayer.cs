/*
 * Each frame Update advances every pending load by one step and, once Unload has begun, one step
 * of the current content's unload. Configs come in through AddConfig, which may start a load at
 * once; a finished load adds its content under the Content child, whose active state is what Show,
 * Hide and IsShown work on. Unload is one-way: it drops loads in progress, unloads the held
 * contents one at a time in the order added, then clears the configs and sets IsUnloaded, after
 * which no config or load is accepted. Interaction events raised by held content are re-raised as
 * SceneContentInteractionEvent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvoro.Content.ARP {
    /// <summary>
    /// Plays one ARP scene: holds its configs and the content loaded from them (each by a SceneContentLoadOp,
    /// pumped a step a frame), shows and hides that content, passes interaction requests to it by path,
    /// and unloads it all.
    /// </summary>
    public class ARPScenePlayer : MonoBehaviour, IARPSceneController, IARPScenePlayer {
        /// <summary>
        /// Configs accepted by AddConfig; a config stays here after its load finishes or fails, and
        /// the list is cleared only when Unload completes.
        /// </summary>
        private readonly List<IContentConfig> configs = new List<IContentConfig>();
        private readonly List<ISceneContent> contents = new List<ISceneContent>();
        /// <summary>
        /// One LoadMap per pending load; StartLoadingContent refuses a second one for the same
        /// config.
        /// </summary>
        private readonly List<LoadMap> loading = new List<LoadMap>();
        /// <summary>
        /// Queue built by Unload and worked from its head by PumpUnload.
        /// </summary>
        private readonly List<UnloadMap> unloading = new List<UnloadMap>();
        private Transform contentRoot;
        /// <summary>
        /// Number of contents queued when Unload began; the denominator of UnloadProgress.
        /// </summary>
        private int unloadCount;
        /// <summary>
        /// Gains one line per failed content unload and stays null if none fail, which decides
        /// between the failed and finished unload events.
        /// </summary>
        private string unloadErrors;

        /// <summary>
        /// IsShown, Show and Hide read contentRoot, which only this method sets.
        /// </summary>
        public static ARPScenePlayer Create(string sceneName) {
            var player = new GameObject("ARPScenePlayer_" + sceneName).AddComponent<ARPScenePlayer>();
            player.SceneName = sceneName;
            player.contentRoot = new GameObject("Content").transform;
            player.contentRoot.parent = player.transform;
            return player;
        }

        /// <summary>
        /// Each event starts with an empty handler, so raising it with no subscribers does not
        /// throw.
        /// </summary>
        public event ARPSceneControllerContentLoadDelegate SceneContentLoadStartedEvent = delegate { };
        public event ARPSceneControllerContentLoadDelegate SceneContentLoadFailedEvent = delegate { };
        public event ARPSceneControllerContentLoadDelegate SceneContentLoadProgressEvent = delegate { };
        public event ARPSceneControllerContentLoadDelegate SceneContentLoadFinishedEvent = delegate { };

        public event ARPSceneControllerContentUnloadDelegate SceneContentUnloadStartedEvent = delegate { };
        public event ARPSceneControllerContentUnloadDelegate SceneContentUnloadFailedEvent = delegate { };
        public event ARPSceneControllerContentUnloadDelegate SceneContentUnloadProgressEvent = delegate { };
        public event ARPSceneControllerContentUnloadDelegate SceneContentUnloadFinishedEvent = delegate { };

        public event ARPSceneControllerUnloadDelegate UnloadStartedEvent = delegate { };
        public event ARPSceneControllerUnloadDelegate UnloadFailedEvent = delegate { };
        public event ARPSceneControllerUnloadDelegate UnloadProgressEvent = delegate { };
        public event ARPSceneControllerUnloadDelegate UnloadFinishedEvent = delegate { };

        public event ARPScenePlayerVisibilityChangedDelegate VisibilityChangedEvent = delegate { };
        public event SceneContentInteractionDelegate SceneContentInteractionEvent = delegate { };

        public IARPScenePlayer Player {
            get { return this; }
        }

        public string SceneName {
            get;
            private set;
        }

        public ISceneContent[] GetAllContent() {
            return contents.ToArray();
        }

        /// <summary>
        /// Duplicate content is refused with false; game object content is reparented under the
        /// Content root, so it follows Show and Hide.
        /// </summary>
        public bool AddContent(ISceneContent content) {
            if (contents.Contains(content)) {
                return false;
            }
            contents.Add(content);
            content.ContentInteractionEvent += OnContentInteraction;
            var goContent = content as ISceneContent_GameObject;
            if (goContent != null && goContent.GameObject != null) {
                goContent.GameObject.transform.parent = contentRoot;
            }
            return true;
        }

        /// <summary>
        /// The content's game object is left under the Content root.
        /// </summary>
        public bool RemoveContent(ISceneContent content) {
            if (!contents.Remove(content)) {
                return false;
            }
            content.ContentInteractionEvent -= OnContentInteraction;
            return true;
        }

        public bool AddConfig(IContentConfig config) {
            return AddConfig(config, null);
        }

        /// <summary>
        /// A null startLoading follows the config: loading starts unless its instructions set
        /// AutoLoad to false, and no instructions counts as auto load. Example: AutoLoad false with
        /// startLoading null adds without loading; startLoading true loads anyway. Null, duplicate
        /// configs and any call once Unload has begun give false.
        /// </summary>
        public bool AddConfig(IContentConfig config, bool? startLoading) {
            if (config == null || configs.Contains(config) || IsUnloading || IsUnloaded) {
                return false;
            }
            configs.Add(config);
            bool autoLoad = config.Instructions == null || config.Instructions.AutoLoad != false;
            if (startLoading ?? autoLoad) {
                return StartLoadingContent(config);
            }
            return true;
        }

        public bool RemoveConfig(IContentConfig config) {
            return configs.Remove(config);
        }

        /// <summary>
        /// False for an unknown config, during or after Unload, or while a load of the same config
        /// is pending; a config whose load already ended can be loaded again.
        /// </summary>
        public bool StartLoadingContent(IContentConfig forConfig) {
            if (!configs.Contains(forConfig) || IsUnloading || IsUnloaded
                || loading.Exists(map => map.Config == forConfig)) {
                return false;
            }
            var map = new LoadMap(forConfig, null);
            map.LoadOp = new SceneContentLoadOp(forConfig);
            loading.Add(map);
            SceneContentLoadStartedEvent(this, new ARPSceneControllerContentLoadEventArgs(forConfig.Name, null, forConfig, 0f, null));
            return true;
        }

        public bool StartLoadingContent(string withName) {
            // Uses the first config with that name; with no match null is passed, which fails the
            // Contains check because null configs are never added.
            return StartLoadingContent(configs.Find(config => config.Name == withName));
        }

        // A path names top content ("a"), content under it ("a/b1", "a/b1*", "a/**"), every top content (""),
        // or top content with its children ("a*", "*") or all under it ("a**", "**").
        public bool InteractionRequest(string path, string categoryName, string methodName, params object[] parameters) {
            // A null path counts as empty, which reaches every top content.
            path = path ?? string.Empty;
            int slash = path.IndexOf('/');
            // Example: "a/b1*" goes out as top name "a", not matched as top level, with sub path
            // "b1*".
            if (slash >= 0) {
                return SceneContent.PerformContentInteractionRequests(contents, path.Substring(0, slash), false, path.Substring(slash + 1), categoryName, methodName, parameters);
            }
            // Example: "a**" becomes name "a" with wildcard "**"; "*" becomes name "" with "*".
            if (path.EndsWith("*")) {
                string wildcard = path.EndsWith("**") ? "**" : "*";
                return SceneContent.PerformContentInteractionRequests(contents, path.Substring(0, path.Length - wildcard.Length), true, wildcard, categoryName, methodName, parameters);
            }
            // A plain name, including "", is sent with no sub path.
            return SceneContent.PerformContentInteractionRequests(contents, path, true, null, categoryName, methodName, parameters);
        }

        public void Show() {
            SetShown(true);
        }

        public void Hide() {
            SetShown(false);
        }

        public bool IsShown {
            // activeSelf reports the Content root's own flag, even while the player object itself
            // is inactive.
            get { return contentRoot.gameObject.activeSelf; }
        }

        /// <summary>
        /// Calling again during or after an unload does nothing.
        /// </summary>
        public void Unload() {
            if (IsUnloading || IsUnloaded) {
                return;
            }
            IsUnloading = true;
            // Pending loads are disposed when their op is IDisposable and dropped without any
            // failed or finished event.
            foreach (var map in loading) {
                var op = map.LoadOp as IDisposable;
                if (op != null) {
                    op.Dispose();
                }
            }
            loading.Clear();
            foreach (var content in contents) {
                unloading.Add(new UnloadMap() { Content = content });
            }
            unloadCount = unloading.Count;
            // With no content, the next Update finds the queue empty and completes the unload at
            // once.
            UnloadStartedEvent(this, new ARPSceneControllerUnloadEventArgs(0f, null));
        }

        public bool IsUnloading {
            get;
            private set;
        }

        public bool IsUnloaded {
            get;
            private set;
        }

        public float UnloadProgress {
            // Example: 4 queued with 1 left gives (4 - 1) / 4 = 0.75; with nothing queued it stays
            // 0 until IsUnloaded makes it 1.
            get { return IsUnloaded ? 1f : unloadCount == 0 ? 0f : (float)(unloadCount - unloading.Count) / unloadCount; }
        }

        // The page's content instructions reach the loaded content by path while the player is enabled.
        void OnEnable() {
            // Requests arriving through the shared message manager reach the loaded content by
            // path only while the player is enabled.
            belmevel.Internal.MessageManager.SharedInstance.InteractionRequestReceivedEvent += OnInteractionRequestReceived;
        }

        /// <summary>
        /// Unsubscribing here keeps a disabled or destroyed player from receiving requests.
        /// </summary>
        void OnDisable() {
            belmevel.Internal.MessageManager.SharedInstance.InteractionRequestReceivedEvent -= OnInteractionRequestReceived;
        }

        private void OnInteractionRequestReceived(object callingObject, string contentName, string categoryName, string methodName, object[] parameters) {
            // The request's content name is used as the path.
            InteractionRequest(contentName, categoryName, methodName, parameters);
        }

        void Update() {
            // Iterates a copy because PumpLoad removes finished maps from loading.
            foreach (var map in loading.ToArray()) {
                PumpLoad(map);
            }
            if (IsUnloading) {
                PumpUnload();
            }
        }

        private void PumpLoad(LoadMap map) {
            var config = map.Config;
            // One step per frame; a progress event follows every step that does not finish.
            map.LoadOp.MoveNext();
            if (!map.LoadOp.IsDone) {
                SceneContentLoadProgressEvent(this, new ARPSceneControllerContentLoadEventArgs(config.Name, null, config, map.LoadOp.Progress, null));
                return;
            }
            loading.Remove(map);
            var content = map.LoadOp.LoadedContent;
            // A load that ends without content also fails; the message joins the exception's inner
            // messages.
            if (map.LoadOp.Exception != null || content == null) {
                string error = map.LoadOp.Exception != null ? FullMessage(map.LoadOp.Exception) : "No content loaded";
                SceneContentLoadFailedEvent(this, new ARPSceneControllerContentLoadEventArgs(config.Name, null, config, 1f, error));
                return;
            }
            var instructions = map.FoundInstructions;
            // When the instructions set ActivateAfterLoad, it decides IsActive before the content
            // is added.
            if (instructions != null && instructions.ActivateAfterLoad.HasValue) {
                content.IsActive = instructions.ActivateAfterLoad.Value;
            }
            AddContent(content);
            SceneContentLoadFinishedEvent(this, new ARPSceneControllerContentLoadEventArgs(config.Name, content, config, 1f, null));
        }

        private void PumpUnload() {
            // At most one content per frame: its unload op is made on the first visit, then
            // stepped once per Update.
            if (unloading.Count > 0) {
                var map = unloading[0];
                if (map.UnloadOp == null) {
                    map.UnloadOp = map.Content.GetUnloadOp();
                    SceneContentUnloadStartedEvent(this, new ARPSceneControllerContentUnloadEventArgs(map.Content.Name, map.Content, 0f, null));
                }
                map.UnloadOp.MoveNext();
                if (!map.UnloadOp.IsDone) {
                    SceneContentUnloadProgressEvent(this, new ARPSceneControllerContentUnloadEventArgs(map.Content.Name, map.Content, map.UnloadOp.Progress, null));
                    UnloadProgressEvent(this, new ARPSceneControllerUnloadEventArgs(UnloadProgress, null));
                    return;
                }
                // The content leaves the queue and the player whether its unload succeeded or
                // failed.
                unloading.RemoveAt(0);
                RemoveContent(map.Content);
                if (map.UnloadOp.Exception != null) {
                    // Example: a failure on content "pano" appends "pano: " plus the joined
                    // messages and a newline.
                    unloadErrors += map.Content.Name + ": " + FullMessage(map.UnloadOp.Exception) + "\n";
                    SceneContentUnloadFailedEvent(this, new ARPSceneControllerContentUnloadEventArgs(map.Content.Name, map.Content, 1f, map.UnloadOp.Error));
                } else {
                    SceneContentUnloadFinishedEvent(this, new ARPSceneControllerContentUnloadEventArgs(map.Content.Name, map.Content, 1f, null));
                }
                UnloadProgressEvent(this, new ARPSceneControllerUnloadEventArgs(UnloadProgress, null));
                return;
            }
            // Reached on the Update after the queue has emptied.
            configs.Clear();
            IsUnloading = false;
            IsUnloaded = true;
            if (unloadErrors != null) {
                UnloadFailedEvent(this, new ARPSceneControllerUnloadEventArgs(1f, unloadErrors));
            } else {
                UnloadFinishedEvent(this, new ARPSceneControllerUnloadEventArgs(1f, null));
            }
        }

        private void SetShown(bool toState) {
            // No change and no event when the state already matches.
            if (IsShown != toState) {
                contentRoot.gameObject.SetActive(toState);
                VisibilityChangedEvent(this, toState);
            }
        }

        private void OnContentInteraction(ISceneContent content, string category, string eventName, params object[] parameters) {
            SceneContentInteractionEvent(content, category, eventName, parameters);
        }

        /// <summary>
        /// Example: outer "Load failed" with inner "File missing" gives "Load failed\nFile
        /// missing".
        /// </summary>
        private static string FullMessage(Exception ex) {
            string message = ex.Message;
            for (var inner = ex.InnerException; inner != null; inner = inner.InnerException) {
                message += "\n" + inner.Message;
            }
            return message;
        }
    }
}
