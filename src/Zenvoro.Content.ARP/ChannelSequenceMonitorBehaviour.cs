/*
 * Bridges loading activity from the sibling ChannelSequenceBehaviour and from every loaded scene
 * controller to outside listeners. Channel and ARP lifecycle events go straight to
 * ARPCoherentControllerManager.SharedInstance, keyed by channel ID or ARP id. When an ARP finishes
 * loading, its controller is kept in a list and its content and player events are subscribed.
 * Content events then go to MessageManager.SharedInstance as content messages, while player
 * visibility becomes ready, shown or hidden notifications. The readyPlayers list sends the ready
 * notice once per player until its ARP unloads; at that point the controller is unsubscribed and
 * both lists are pruned.
 */
using System.Collections.Generic;
using UnityEngine;


using belmevel.Internal;

namespace Zenvoro.Content.ARP
{
    [RequireComponent(typeof(ChannelSequenceBehaviour))]
    public class ChannelSequenceMonitorBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Set once in Awake; it stays null only when the component lookup failed, which is what
        /// OnEnable checks.
        /// </summary>
        ChannelSequenceBehaviour toMonitor;

        /// <summary>
        /// Players that have already produced a ready notice; membership is by reference, and an
        /// entry lives until an ARP unload with a matching scene name.
        /// </summary>
        List<IARPScenePlayer> readyPlayers = new List<IARPScenePlayer>();
        /// <summary>
        /// Controllers whose events this component has subscribed to, so the unload handler can
        /// find and unsubscribe them by scene name.
        /// </summary>
        List<IARPSceneController> controllers = new List<IARPSceneController>();

        void Awake()
        {
            toMonitor = GetComponent<ChannelSequenceBehaviour>();
            if (toMonitor == null)
            {
                Debug.LogError("ChannelSequenceMonitorBehaviour requires a ChannelSequenceBehaviour reference");
                // Destroy is deferred by Unity, so OnEnable can still run after this; the null
                // check there keeps it from subscribing.
                Destroy(this);
                return;

            }
        }
        void OnEnable()
        {   
            if(toMonitor==null){
                return;  
            }

            // Hooks every channel and ARP lifecycle event of the monitored sequence; scene-content
            // events are hooked per controller later, in RegisterListeners.
            toMonitor.ChannelLoadedEvent += OnChannelLoadedEvent;
            toMonitor.ChannelLoadStartedEvent += OnChannelLoadStartedEvent;
            toMonitor.ChannelLoadProgressEvent += OnChannelLoadProgressEvent;
            toMonitor.ChannelLoadFailedEvent += OnChannelLoadFailedEvent;
            toMonitor.ChannelUnloadedEvent += OnChannelUnloadedEvent;
            toMonitor.ChannelUnloadStartedEvent += OnChannelUnloadStartedEvent;
            toMonitor.ChannelUnloadProgressEvent += OnChannelUnloadProgressEvent;
            toMonitor.ChannelUnloadFailedEvent += OnChannelUnloadFailedEvent;

            toMonitor.ARPLoadStartedEvent += OnARPLoadStartedEvent;
            toMonitor.ARPLoadProgressEvent += OnARPLoadProgressEvent;
            toMonitor.ARPLoadFailedEvent += OnARPLoadFailedEvent;
            toMonitor.ARPLoadedEvent += OnARPLoadedEvent;
            toMonitor.ARPUnloadStartedEvent += OnARPUnloadStartedEvent;
            toMonitor.ARPUnloadProgressEvent += OnARPUnloadProgressEvent;

            toMonitor.ARPUnloadFailedEvent += OnARPUnloadFailedEvent;
            toMonitor.ARPUnloadedEvent += OnARPUnloadedEvent;
        }

        /// <summary>
        /// Subscribes to the eight load and unload content events of one controller and, if it has
        /// a player, to that player's visibility and interaction events; a null controller is
        /// ignored. UnregisterListeners must mirror this list exactly, or handlers stay attached.
        /// </summary>
        void RegisterListeners(IARPSceneController forController)
        {
            if (forController != null)
            {
                forController.SceneContentLoadStartedEvent += OnSceneContentLoadStartedEvent;
                forController.SceneContentLoadFailedEvent += OnSceneContentLoadFailedEvent;
                forController.SceneContentLoadProgressEvent += OnSceneContentLoadProgressEvent;
                forController.SceneContentLoadFinishedEvent += OnSceneContentLoadFinishedEvent;

                forController.SceneContentUnloadStartedEvent += OnSceneContentUnloadStartedEvent;
                forController.SceneContentUnloadFailedEvent += OnSceneContentUnloadFailedEvent;
                forController.SceneContentUnloadProgressEvent += OnSceneContentUnloadProgressEvent;
                forController.SceneContentUnloadFinishedEvent += OnSceneContentUnloadFinishedEvent;

                // The player is read at subscription time; UnregisterListeners reads
                // forController.Player again, so it detaches the player events only if the same
                // player is still returned.
                IARPScenePlayer player = forController.Player;

                if (player != null)
                {
                    player.VisibilityChangedEvent += OnPlayerVisibilityChangedEvent;
                    player.SceneContentInteractionEvent += OnSceneContentInteractionEvent;
                }
            }
        }
        void UnregisterListeners(IARPSceneController forController)
        {
            if (forController != null)
            {
                forController.SceneContentLoadStartedEvent -= OnSceneContentLoadStartedEvent;
                forController.SceneContentLoadFailedEvent -= OnSceneContentLoadFailedEvent;
                forController.SceneContentLoadProgressEvent -= OnSceneContentLoadProgressEvent;
                forController.SceneContentLoadFinishedEvent -= OnSceneContentLoadFinishedEvent;

                forController.SceneContentUnloadStartedEvent -= OnSceneContentUnloadStartedEvent;
                forController.SceneContentUnloadFailedEvent -= OnSceneContentUnloadFailedEvent;
                forController.SceneContentUnloadProgressEvent -= OnSceneContentUnloadProgressEvent;
                forController.SceneContentUnloadFinishedEvent -= OnSceneContentUnloadFinishedEvent;

                IARPScenePlayer player = forController.Player;
                
                if (player != null)
                {
                    player.VisibilityChangedEvent -= OnPlayerVisibilityChangedEvent;
                    player.SceneContentInteractionEvent -= OnSceneContentInteractionEvent;
                }
            }
        }

        /// <summary>
        /// Sends a scene controller event to MessageManager under the category SceneController. The
        /// player's scene name is the content name, or an empty string when there is no player or
        /// it has no name. For example, a load progress event goes out as method
        /// SceneContentLoadProgress with parameters ContentName and Progress.
        /// </summary>
        void ForwardControllerEvent(IARPSceneController controller, string eventName, params object[] parameters)
        {
            if (controller == null)
            {
                return;
            }

            string name = controller.Player == null ? null : controller.Player.SceneName;
            if (name == null)
            {
                name = string.Empty;
            }

            ForwardMessageToJS(controller, name, "SceneController", eventName, parameters);
        }

        /// <summary>
        /// Every message, from controller events and content interactions alike, leaves through
        /// this one call with the calling object passed along.
        /// </summary>
        void ForwardMessageToJS(object callingObject, string contentName, string categoryName, string methodName, params object[] parameters)
        {
            belmevel.Internal.MessageManager.SharedInstance.SendContentMessage(callingObject, contentName, categoryName, methodName, parameters);
        }
        
        /// <summary>
        /// Completed loads carry an ILoadedChannel, so the ID comes from its ChannelEntry; every
        /// other channel handler gets the entry directly.
        /// </summary>
        void OnChannelLoadedEvent(ILoadedChannel loadedChannel)
        {         
            ARPCoherentControllerManager.SharedInstance.NotifyChannelLoadCompleted(loadedChannel.ChannelEntry.ID);
        }

        void OnChannelLoadStartedEvent(IChannelDBEntry channel)
        {                     
            ARPCoherentControllerManager.SharedInstance.NotifyChannelLoadStarted(channel.ID);
        }

        void OnChannelLoadProgressEvent(IChannelDBEntry channel, float progress)
        {
            ARPCoherentControllerManager.SharedInstance.NotifyChannelLoadProgress(channel.ID, progress);
        }

        void OnChannelLoadFailedEvent(IChannelDBEntry channel, string error)
        {
            ARPCoherentControllerManager.SharedInstance.NotifyChannelLoadFailed(channel.ID, error);
        }

        void OnChannelUnloadedEvent(IChannelDBEntry channel)
        {
            ARPCoherentControllerManager.SharedInstance.NotifyChannelUnloadCompleted(channel.ID);
        }

        void OnChannelUnloadStartedEvent(IChannelDBEntry channel)
        {
            ARPCoherentControllerManager.SharedInstance.NotifyChannelUnloadStarted(channel.ID);
        }

        void OnChannelUnloadProgressEvent(IChannelDBEntry channel, float progress)
        {
            ARPCoherentControllerManager.SharedInstance.NotifyChannelUnloadProgress(channel.ID, progress);
        }

        void OnChannelUnloadFailedEvent(IChannelDBEntry channel, string error)
        {
            ARPCoherentControllerManager.SharedInstance.NotifyChannelUnloadFailed(channel.ID, error);
        }

        void OnARPLoadStartedEvent(string id)
        {
            ARPCoherentControllerManager.SharedInstance.NotifyARPLoadStarted(id);
        }

        void OnARPLoadProgressEvent(string id, float progress)
        {
            ARPCoherentControllerManager.SharedInstance.NotifyARPLoadProgress(id, progress);
        }

        /// <summary>
        /// A cancelled load is reported as cancelled without its error text; only a load that was
        /// not cancelled passes the error on.
        /// </summary>
        void OnARPLoadFailedEvent(string id, bool cancelled, string error)
        {
            if (cancelled)
            {
                ARPCoherentControllerManager.SharedInstance.NotifyARPLoadCancelled(id);
            }
            else
            {
                ARPCoherentControllerManager.SharedInstance.NotifyARPLoadFailed(id, error);
            }
        }

        /// <summary>
        /// Order matters here. The completion notice goes first, then the controller is subscribed
        /// and tracked so a later unload can find it. Finally, the player's current IsShown state
        /// is replayed through the visibility handler, because a player already shown at this point
        /// would never raise VisibilityChangedEvent for it. A shown player thus yields ready and
        /// shown notices at once.
        /// </summary>
        void OnARPLoadedEvent(string id, IARPSceneController loadedController)
        {
            ARPCoherentControllerManager.SharedInstance.NotifyARPLoadCompleted(id);
            RegisterListeners(loadedController);
            controllers.Add(loadedController);

            IARPScenePlayer loadedPlayer = loadedController.Player;
            OnPlayerVisibilityChangedEvent(loadedPlayer, loadedPlayer.IsShown);
        }

        void OnARPUnloadStartedEvent(string id)
        {
            ARPCoherentControllerManager.SharedInstance.NotifyARPUnloadStarted(id);
        }

        void OnARPUnloadProgressEvent(string id, float progress)
        {
            ARPCoherentControllerManager.SharedInstance.NotifyARPUnloadProgress(id, progress);
        }

        void OnARPUnloadFailedEvent(string id, string error)
        {
            ARPCoherentControllerManager.SharedInstance.NotifyARPUnloadFailed(id, error);
        }

        /// <summary>
        /// Matches controllers to the unloaded ARP by comparing the player's SceneName with id,
        /// detaches their listeners and drops them. Entries that are null or have lost their player
        /// are dropped as well. Ready players with that scene name are forgotten, so a later reload
        /// announces ready again, and only then is completion reported.
        /// </summary>
        void OnARPUnloadedEvent(string id)
        {
            for (int i = 0; i < controllers.Count; i++)
            {
                IARPSceneController controller = controllers[i];
                if (controller == null || controller.Player == null)
                {
                    // RemoveAt followed by i-- keeps the index on the element that slid into the
                    // freed slot. With [A, B] and A removed at i = 0, i becomes -1, the loop
                    // increments it to 0, and B is checked.
                    controllers.RemoveAt(i--);
                }
                else if (controller.Player.SceneName == id)
                {
                    UnregisterListeners(controller);
                    controllers.RemoveAt(i--);
                }
            }

            // Applies the same null, missing-player or matching-name rule in one pass over
            // whatever the list holds now.
            controllers.RemoveAll(delegate(IARPSceneController c)
            {
                return c == null || c.Player == null || c.Player.SceneName == id;
            });

            readyPlayers.RemoveAll(delegate(IARPScenePlayer p)
            {
                return p == null || p.SceneName == id;
            });
            
            ARPCoherentControllerManager.SharedInstance.NotifyARPUnloadCompleted(id);
        }

        /// <summary>
        /// A player counts as ready the first time it is seen visible: it is added to readyPlayers
        /// and NotifyARPReady is sent. NotifyARPShown then follows on that show and every later
        /// one. Hiding only sends NotifyARPHidden and leaves the player in readyPlayers.
        /// </summary>
        void OnPlayerVisibilityChangedEvent(IARPScenePlayer player, bool isVisible)
        {
            if (player == null)
            {
                return;
            }

            if (isVisible)
            {
                if (!readyPlayers.Contains(player))
                {
                    readyPlayers.Add(player);

                    ARPCoherentControllerManager.SharedInstance.NotifyARPReady(player.SceneName);
                }

                ARPCoherentControllerManager.SharedInstance.NotifyARPShown(player.SceneName);
            }
            else
            {
                ARPCoherentControllerManager.SharedInstance.NotifyARPHidden(player.SceneName);
            }
        }

        /// <summary>
        /// Interaction messages use the content's FullPath as content name and the category the
        /// content supplied, unlike controller events, which use the scene name and the fixed
        /// SceneController category.
        /// </summary>
        void OnSceneContentInteractionEvent(ISceneContent content, string category, string eventName, params object[] parameters)
        {
            ForwardMessageToJS(content, content.FullPath, category, eventName, parameters);
        }

        void OnSceneContentLoadStartedEvent(IARPSceneController controller, ARPSceneControllerContentLoadEventArgs args)
        {
            ForwardControllerEvent(controller, "SceneContentLoadStarted", args.ContentName);
        }

        void OnSceneContentLoadFailedEvent(IARPSceneController controller, ARPSceneControllerContentLoadEventArgs args)
        {
            ForwardControllerEvent(controller, "SceneContentLoadFailed", args.ContentName, args.Error);
        }

        void OnSceneContentLoadProgressEvent(IARPSceneController controller, ARPSceneControllerContentLoadEventArgs args)
        {
            ForwardControllerEvent(controller, "SceneContentLoadProgress", args.ContentName, args.Progress);
        }

        void OnSceneContentLoadFinishedEvent(IARPSceneController controller, ARPSceneControllerContentLoadEventArgs args)
        {
            // From load finished onward, and in every unload message, the content's InstanceID is
            // sent after ContentName; failure messages add Error last and progress messages add
            // Progress last.
            ForwardControllerEvent(controller, "SceneContentLoadFinished", args.ContentName, args.Content.InstanceID);
        }

        void OnSceneContentUnloadStartedEvent(IARPSceneController controller, ARPSceneControllerContentUnloadEventArgs args)
        {
            ForwardControllerEvent(controller, "SceneContentUnloadStarted", args.ContentName, args.Content.InstanceID);
        }

        void OnSceneContentUnloadFailedEvent(IARPSceneController controller, ARPSceneControllerContentUnloadEventArgs args)
        {
            ForwardControllerEvent(controller, "SceneContentUnloadFailed", args.ContentName, args.Content.InstanceID, args.Error);
        }

        void OnSceneContentUnloadProgressEvent(IARPSceneController controller, ARPSceneControllerContentUnloadEventArgs args)
        {
            ForwardControllerEvent(controller, "SceneContentUnloadProgress", args.ContentName, args.Content.InstanceID, args.Progress);
        }

        void OnSceneContentUnloadFinishedEvent(IARPSceneController controller, ARPSceneControllerContentUnloadEventArgs args)
        {
            ForwardControllerEvent(controller, "SceneContentUnloadFinished", args.ContentName, args.Content.InstanceID);
        }
    }
}
