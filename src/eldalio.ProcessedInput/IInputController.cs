/*
 * Defines a touch pipeline built from a provider that supplies raw touches, a modifier that
 * adjusts positions, and a parser that decides which touches are taps. The controller holds one of
 * each, each swappable through its setters, and CalculateTouches is the call that refreshes its
 * touches. It reports active touches and potential taps, with lookup by ID, and raises events for
 * updated, started and finished touches and for finished taps.
 */
namespace eldalio.ProcessedInput {
	// Split out so that there is an interface with a list of
	// possible output values and a method to determine if
	// self an output was a Tap
	
	public enum TouchState {
	  Inactive = 0,
	  Down = 1,
	  Active = 2,
	  Up = 3
	}

	public delegate void InputControllerDelegate(ITouch relevantTouch);

	public delegate void InputControllerUpdatedDelegate(ITouch[] relevantTouches);

	public interface IInputControllerStatus {
	  event InputControllerUpdatedDelegate TouchesCalculatedEvent;

	  event InputControllerDelegate TouchStartedEvent;

	  event InputControllerDelegate TouchFinishedEvent;

	  event InputControllerDelegate TapFinishedEvent;
	
	  ITouch[] ActiveTouches { get; }

	  int ActiveTouchCount { get; }

	  /// <summary>
	  /// Touches that may still become taps, kept apart from ActiveTouches.
	  /// </summary>
	  ITouch[] ActivePotentialTaps { get; }

	  int ActivePotentialTapCount { get; }

	  int MaxTouchCount { get; }

	  InputProcessingBehaviourType ProcessingBehaviour { get; }
	
	  IInputProvider InputProvider { get; }

	  IInputModifier InputModifier { get; }

	  IInputParser InputParser { get; }
	
	  ITouch ActiveTouchForId(int id);

	  ITouch ActivePotentialTapForId(int id);

	  bool TouchIsTap(ITouch touch);
	}

	public interface IInputController : IInputControllerStatus {
	  void CalculateTouches();

	  /// <summary>
	  /// Redeclared with a setter for the controlling side.
	  /// </summary>
	  int MaxTouchCount { get; set; }

	  InputProcessingBehaviourType ProcessingBehaviour { get; set; }
	
	  void SetInputProvider(IInputProvider toObj);

	  void SetInputModifier(IInputModifier toObj);

	  void SetInputParser(IInputParser toObj);
  	}

  	public interface IInputParser {
  		bool TouchIsTap(ITouch touch);
  	}

  	public interface IInputProvider {
  		SimpleTouch[] GetTouches();
  	}
}
