/*
 * Concrete interactions that a scene content node holds and dispatches to. They cover animation
 * playback over the AnimSequenceBehaviours under a GameObject, audio and video players, GameObject
 * parenting and activation, asset bundle release and opening a web page. Those that broadcast turn
 * their component's events into InteractionEvent calls with a category and an event name, such as
 * "Video" and "Started", which the owning content re-raises. Every GetUnloadOp does any cleanup
 * right away (dropping references, unhooking events, unloading the video or bundle) and returns
 * null, so there is nothing further to step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using eldalio.Operations;
using Zenvoro.Content.Video;

namespace Zenvoro.Content
{
	public class SceneContentInteraction_AnimPlayer : ISceneContentInteraction, ISceneContentInteraction_EventBroadcaster, ISceneContentInteraction_Anim
	{
		private GameObject primaryGO;
		
		public SceneContentInteraction_AnimPlayer(GameObject primaryGO)
		{
			PrimaryGO = primaryGO;
		}
		
		public event InteractionEventHandler InteractionEvent = delegate{};
		
		public event AnimSequence_StartedAnimDelegate AnimationStartedEvent = delegate{};
		public event AnimSequence_FinishedAnimDelegate AnimationFinishedEvent = delegate{};
		
		/// <summary>
		/// Setting this moves the start and finish subscriptions from the old object's
		/// AnimSequenceBehaviours, inactive ones included, to the new object's; null just unhooks.
		/// </summary>
		public GameObject PrimaryGO
		{
			get{return primaryGO;}
			set
			{
				AnimSequenceBehaviour[] curAnimPlayers = AnimPlayers;
				if (curAnimPlayers != null)
				{
					for (int i = 0; i < curAnimPlayers.Length; i++)
					{
						curAnimPlayers[i].AnimationStartedEvent -= OnAnimationStartedEvent;
						curAnimPlayers[i].AnimationFinishedEvent -= OnAnimationFinishedEvent;
					}
				}
				
				primaryGO = value;
				
				curAnimPlayers = AnimPlayers;
				if (curAnimPlayers != null)
				{
					for (int i = 0; i < curAnimPlayers.Length; i++)
					{
						curAnimPlayers[i].AnimationStartedEvent += OnAnimationStartedEvent;
						curAnimPlayers[i].AnimationFinishedEvent += OnAnimationFinishedEvent;
					}
				}
			}
		}
		
		private AnimSequenceBehaviour[] AnimPlayers
		{
			get
			{
				return primaryGO != null ? primaryGO.GetComponentsInChildren<AnimSequenceBehaviour>(true) : null;
			}
		}
		
		/// <summary>
		/// Plays on each player that is active in the hierarchy and has an animation of that name,
		/// so several can play at once; playNow picks QueueMode.PlayNow, otherwise CompleteOthers.
		/// </summary>
		public void PlayAnim(string name, bool playNow)
		{
			AnimSequenceBehaviour[] animPlayers = AnimPlayers;
			if (animPlayers != null)
			{
				for (int i = 0; i < animPlayers.Length; i++)
				{
					if (animPlayers[i].gameObject.activeInHierarchy && animPlayers[i].HasAnimOfName(name))
						animPlayers[i].PlayAnim (name, playNow ? QueueMode.PlayNow : QueueMode.CompleteOthers);
				}
			}
		}
		
		/// <summary>
		/// Forwards to local listeners and also as an Anim/Started interaction event carrying the
		/// animation name.
		/// </summary>
		private void OnAnimationStartedEvent(IAnimSequence sequence, string animName)
		{
			AnimationStartedEvent(sequence, animName);
			RaiseInteractionEvent(this, "Anim", "Started", animName);
		}
		
		private void OnAnimationFinishedEvent(IAnimSequence sequence, string animName)
		{
			AnimationFinishedEvent(sequence, animName);
			RaiseInteractionEvent(this, "Anim", "Finished", animName);
		}
		
		private void RaiseInteractionEvent(ISceneContentInteraction fromInteraction, string category, string eventName, params object[] parameters)
		{
			InteractionEvent(fromInteraction, category, eventName, parameters);
		}
		
		/// <summary>
		/// Clearing PrimaryGO unhooks the animation events before the null op is returned.
		/// </summary>
		public ISimpleOp GetUnloadOp()
		{
			PrimaryGO = null;
			return null;
		}
	}
	
	public class SceneContentInteraction_AssetBundle : ISceneContentInteraction, ISceneContentInteraction_AssetBundle
	{
		private IAssetBundleBridge bundle;
		
		public SceneContentInteraction_AssetBundle(IAssetBundleBridge bundle)
		{
			this.bundle = bundle;
		}
		
		/// <summary>
		/// The bundle is unloaded right away with true passed, and the reference is kept.
		/// </summary>
		public ISimpleOp GetUnloadOp()
		{
			if (bundle != null)
				bundle.Unload(true);
			
			return null;
		}
	}
	
	public class SceneContentInteraction_Audio : ISceneContentInteraction, ISceneContentInteraction_EventBroadcaster, ISceneContentInteraction_Audio
	{
		private SceneAudioBehaviour audioBhvr;
		
		public SceneContentInteraction_Audio(SceneAudioBehaviour audioBhvr)
		{
			AudioBhvr = audioBhvr;
		}
		
		public event InteractionEventHandler InteractionEvent = delegate{};
		
		public SceneAudioBehaviour AudioBhvr
		{
			get{return audioBhvr;}
			set
			{
				audioBhvr = value;
			}
		}
		
		public void PlaySound()
		{
			// Requests are dropped when no behaviour is set, as after unload.
			if (audioBhvr != null)
				audioBhvr.PlayRequest();
		}
		
		public void PauseSound()
		{
			if (audioBhvr != null)
				audioBhvr.PauseRequest();
		}
		
		public void StopSound()
		{
			if (audioBhvr != null)
				audioBhvr.StopRequest();
		}
		
		public ISimpleOp GetUnloadOp()
		{
			AudioBhvr = null;
			return null;
		}
		
		private void RaiseInteractionEvent(ISceneContentInteraction fromInteraction, string category, string eventName, params object[] parameters)
		{
			InteractionEvent(fromInteraction, category, eventName, parameters);
		}
	}
	
	public class SceneContentInteraction_Transform : ISceneContentInteraction, ISceneContentInteraction_Transform
	{
		private GameObject primaryGO;
		
		public SceneContentInteraction_Transform(GameObject primaryGO)
		{
			this.primaryGO = primaryGO;
		}
		
		public void SetParent(Transform toParent)
		{
			// Assigning transform.parent keeps the object's world position, as Unity does for this
			// property.
			primaryGO.transform.parent = toParent;
		}
		
		public void SetActive(bool state)
		{
			primaryGO.SetActive(state);
		}
		
		//the object at that path under this one ("child" or "child/grandchild")
		public void SetActive(string childPath, bool state)
		{
			Transform child = primaryGO.transform.Find(childPath);
			if (child != null)
				child.gameObject.SetActive(state);
		}
		
		public ISimpleOp GetUnloadOp()
		{
			primaryGO = null;
			return null;
		}
	}
	
	public class SceneContentInteraction_Video : ISceneContentInteraction, ISceneContentInteraction_EventBroadcaster, ISceneContentInteraction_Video
	{
		private VideoTexturePlayerBehaviour player;
		private Action fullScreenShownCB;
		private Action fullScreenHiddenCB;
		/// <summary>
		/// The configs are applied each time playback starts.
		/// </summary>
		private List<IMaterialConfig> materialConfigs = new List<IMaterialConfig>();
		
		//a video on a texture in the scene
		public SceneContentInteraction_Video(VideoTexturePlayerBehaviour player)
		{
			Player = player;
		}
		
		//a full screen video, with what to do as it is shown and hidden
		public SceneContentInteraction_Video(VideoTexturePlayerBehaviour player, Action fullScreenShownCB, Action fullScreenHiddenCB)
			: this(player)
		{
			// Marks the video as full screen, so start runs the shown callback and stop or finish
			// runs the hidden one.
			IsFullScreenVideo = true;
			this.fullScreenShownCB = fullScreenShownCB;
			this.fullScreenHiddenCB = fullScreenHiddenCB;
		}
		
		public event InteractionEventHandler InteractionEvent = delegate{};
		
		public event Action VidStartedEvent = delegate{};
		public event Action VidStoppedEvent = delegate{};
		public event Action VidFinishedEvent = delegate{};
		
		public bool IsFullScreenVideo {get; private set;}
		
		public VideoTexturePlayerBehaviour Player
		{
			get{return player;}
			set
			{
				// Swapping players moves the started, stopped and finished subscriptions, and null
				// only unhooks.
				if (player != null)
				{
					player.VideoStartedEvent -= OnVideoStarted;
					player.VideoStoppedEvent -= OnVideoStopped;
					player.VideoFinishedEvent -= OnVideoFinished;
				}
				
				player = value;
				
				if (player != null)
				{
					player.VideoStartedEvent += OnVideoStarted;
					player.VideoStoppedEvent += OnVideoStopped;
					player.VideoFinishedEvent += OnVideoFinished;
				}
			}
		}
		
		//the scene's materials of the config's name show the video texture in the config's texture properties once it starts
		public void AddMaterial(IMaterialConfig config)
		{
			materialConfigs.Add(config);
		}
		
		public void PlayVideo(bool canResume=true)
		{
			if (player != null)
				player.PlayRequest(canResume);
		}
		
		public void PauseVideo()
		{
			if (player != null)
				player.PauseRequest();
		}
		
		public void StopVideo()
		{
			if (player != null)
				player.StopRequest();
		}
		
		private void OnVideoStarted()
		{
			if (IsFullScreenVideo && fullScreenShownCB != null)
				fullScreenShownCB();
			
			// For each config, every loaded Material whose name equals the config name gets the
			// player's VideoTexture in each of the config's Texture2D properties; other property
			// types are left alone.
			foreach (IMaterialConfig config in materialConfigs)
			{
				foreach (Material mat in UnityEngine.Object.FindObjectsOfType<Material>())
				{
					if (mat.name != config.Name)
						continue;
					foreach (IMaterialProperty prop in config.Properties)
					{
						if (prop.Type == MaterialPropertyType.Texture2D)
							mat.SetTexture(prop.Name, player.VideoTexture);
					}
				}
			}
			VidStartedEvent();
			RaiseInteractionEvent(this, "Video", "Started");
		}
		
		private void OnVideoStopped()
		{
			// Stop and finish both run the hidden callback.
			if (IsFullScreenVideo && fullScreenHiddenCB != null)
				fullScreenHiddenCB();
			
			VidStoppedEvent();
			RaiseInteractionEvent(this, "Video", "Stopped");
		}
		
		private void OnVideoFinished()
		{
			if (IsFullScreenVideo && fullScreenHiddenCB != null)
				fullScreenHiddenCB();
			
			VidFinishedEvent();
			RaiseInteractionEvent(this, "Video", "Finished");
		}
		
		private void RaiseInteractionEvent(ISceneContentInteraction fromInteraction, string category, string eventName, params object[] parameters)
		{
			InteractionEvent(fromInteraction, category, eventName, parameters);
		}
		
		public ISimpleOp GetUnloadOp()
		{
			// Unloads the video before detaching the player, then forgets the material configs.
			if (player != null)
				player.UnloadVideo();
			
			Player = null;
			materialConfigs.Clear();
			return null;
		}
	}
	
	public class SceneContentInteraction_Web : ISceneContentInteraction, Zenvoro.Content.ARP.ISceneContentInteraction_Web
	{
		public SceneContentInteraction_Web(string defaultUrl)
		{
			DefaultUrl = defaultUrl;
		}
		
		public string DefaultUrl {get; private set;}
		
		public void OpenURLExternally(string url)
		{
			// Opens exactly the url given; DefaultUrl is supplied by the caller when it has no url
			// of its own.
			Application.OpenURL(url);
		}
		
		public ISimpleOp GetUnloadOp()
		{
			return null;
		}
	}
}
