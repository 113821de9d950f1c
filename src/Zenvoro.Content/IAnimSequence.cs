/*
 * Declares an animation sequence that plays clips from IAnimPlayInstruction values, with an
 * optional Unity QueueMode. It raises events when a clip starts, when a clip finishes and when an
 * AnimationEvent is received. Each event passes the sequence and the animation name, and the
 * AnimationEvent where there is one.
 */
using UnityEngine;

namespace Zenvoro.Content
{
	public delegate void AnimSequenceDelegate(IAnimSequence sequence);
	
	public delegate void AnimSequence_StartedAnimDelegate(IAnimSequence sequence, string animName);
	public delegate void AnimSequence_FinishedAnimDelegate(IAnimSequence sequence, string animName);
	
	public delegate void AnimSequence_AnimEventDelegate(IAnimSequence sequence, string animName, AnimationEvent animEvent);
	
	
	public interface IAnimSequence
	{
		event AnimSequence_StartedAnimDelegate AnimationStartedEvent;
		event AnimSequence_FinishedAnimDelegate AnimationFinishedEvent;
		
		event AnimSequence_AnimEventDelegate AnimationEventReceivedEvent;
		
		void PlayAnim(IAnimPlayInstruction instructions);
		void PlayAnim(IAnimPlayInstruction instructions, QueueMode queue);
	}

}
