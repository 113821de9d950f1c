/*
 * Plays a sequence that can start, stop, or reset to an interpolation value, and reports its
 * progress plus start and finish events.
 */
using eldalio.Operations;

namespace eldalio.Misc {
	public delegate void SequenceDelegate(string message);

	public interface ISequence {
	  event SequenceDelegate SequenceStartedEvent;

	  event SequenceDelegate SequenceFinishedEvent;

	  void StartSequence();

	  void StopSequence();

	  void ResetSequence(float lerpVal);

	  bool IsPlaying { get; }

	  bool IsFinished { get; }

	  float CurrentProgress { get; }
	}
}
