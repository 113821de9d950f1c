using UnityEngine;

using eldalio.Operations;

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
}
