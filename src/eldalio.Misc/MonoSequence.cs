using System;
using System.Collections;
using UnityEngine;

namespace eldalio.Misc
{
	/// <summary>
	/// Abstract implementation of <see cref="ISequence"/> as a MonoBehaviour
	/// </summary>
	public abstract class MonoSequence : MonoBehaviour, ISequence
	{
		public abstract void StartSequence();

		public abstract void StopSequence();

		public abstract void ResetSequence(float lerpVal);

		public abstract bool IsPlaying
		{
			get;
		}

		public abstract bool IsFinished
		{
			get;
		}

		public abstract float CurrentProgress
		{
			get;
		}

		/// <summary>
		/// Fired when the sequence is started
		/// </summary>
		public event SequenceDelegate SequenceStartedEvent;

		/// <summary>
		/// Fired when the sequence is finished
		/// </summary>
		public event SequenceDelegate SequenceFinishedEvent;

		/// <summary>
		/// Nothing is raised when no handler is attached, and the message defaults to an empty
		/// string.
		/// </summary>
		protected void RaiseSequenceStartedEvent (string message = "") 
		{
			if (this.SequenceStartedEvent != null) {
				this.SequenceStartedEvent (message);
			}
		}

		protected void RaiseSequenceFinishedEvent (string message = "")
		{
			if (this.SequenceFinishedEvent != null) {
				this.SequenceFinishedEvent (message);
			}
		}

	}

	/// <summary>
	/// Abstract implementation of <see cref="ISequence"/> as a <see cref="MonoBehaviour"/>, with virtual
	/// methods <see cref="SimpleMonoSequence.TransitionLogic"/>, <see cref="SimpleMonoSequence.ResetState"/> and 
	/// <see cref="SimpleMonoSequence.FinaliseState"/> as specialisation points
	/// </summary>
	/// <remarks>
	/// Subclasses are <b>required</b> to implement <see cref="SimpleMonoSequence.TransitionLogic"/>
	/// </remarks>
	public abstract class SimpleMonoSequence : MonoSequence
	{
		/// <summary>
		/// Run at intervals between 0.0f and 1.0f to modify sequence state
		/// </summary>
		/// <param name="t">The progress value to modify to, between 0.0f and 1.0f</param>
		/// <returns>Progress value to process next, between 0.0f and 1.0f</returns>
		protected abstract float TransitionLogic(float t);

		protected virtual void UpdateLogic()
		{
		}

		/// <summary>
		/// Modify sequence state, run when called via 
		/// <see cref="MonoSequence.ResetSequence(float)"/>
		/// </summary>
		/// <param name="t">The progress value to modify to, between 0.0f and 1.0f</param>
		protected virtual void ResetState(float t)
		{
		}

		/// <summary>
		/// Run once after the sequence is finished, to clean up or prepare state
		/// </summary>
		protected virtual void FinaliseState ()
		{
		}

		protected virtual bool GetIsPlaying ()
		{
			return currentOp != null;
		}

		protected virtual bool GetIsFinished ()
		{
			// Finished needs both a stop and progress of at least 1, so ResetSequence(1) reads as
			// finished without having run.
			return  !IsPlaying && currentProgress >= 1.0f;
		}

		public override bool IsPlaying
		{
			get 
			{
				return GetIsPlaying ();
			}
		}

		public override bool IsFinished
		{
			get
			{
				return GetIsFinished ();
			}
		}

		public override float CurrentProgress
		{
			get
			{
				return currentProgress;
			}
		}

		/// <summary>
		/// Progress is left where it was, so StartSequence resumes from there. Neither
		/// FinaliseState nor the finished event runs.
		/// </summary>
		public override void StopSequence()
		{
			//If playing, drop the current operation
			if (IsPlaying) {
				currentOp = null;
			}
		}

		public override void StartSequence()
		{
			//If not playing, start the sequence operation
			if (!IsPlaying) {
				// After a finished run, progress is still 1. A new start skips the loop and raises
				// started, FinaliseState and finished again in one frame.
				currentOp = SequenceOperationLogic ();
			}
		}

		public override void ResetSequence(float lerpVal)
		{
			StopSequence ();

			// lerpVal is not clamped, and any value of 1 or more makes the next start finish at
			// once.
			currentProgress = lerpVal;
			ResetState (currentProgress);
		}

		/// <summary>
		/// One step per frame, and only while Unity calls Update, so a disabled component pauses
		/// the sequence.
		/// </summary>
		private void Update()
		{
			if (IsPlaying) {
				if (!currentOp.MoveNext ()) {
					currentOp = null;
				}
			}
		}

		IEnumerator SequenceOperationLogic ()
		{
			// The started event fires on the first Update after StartSequence, not inside
			// StartSequence.
			RaiseSequenceStartedEvent (startMessage);

			while (currentProgress < 1.0f) {
				// TransitionLogic must reach 1 eventually; a value that never grows keeps the
				// sequence playing forever.
				currentProgress = TransitionLogic (currentProgress);
				yield return false;
			}

			FinaliseState ();
			RaiseSequenceFinishedEvent (finishMessage);
		}

		/// <summary>
		/// Passed with the events; these are null unless a subclass sets them.
		/// </summary>
		protected string startMessage;
		protected string finishMessage;

		private IEnumerator currentOp;
		private float currentProgress;
	}
}
