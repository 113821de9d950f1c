/*
 * Builds the processed touch list at most once a frame, on the first read of ActiveTouches or
 * ActivePotentialTaps, or on a direct call to CalculateTouches. Each pass matches the provider's
 * raw touches to cached touches by id. It applies the optional modifier and marks touches the
 * provider has dropped as Up. It then rebuilds both arrays and raises the started, finished, tap
 * and calculated events. An optional parser replaces the built-in tap test.
 */
using System.Collections.Generic;
using UnityEngine;

namespace eldalio.ProcessedInput
{
	/// <summary>
	/// Turns the touches of an input provider into processed touches, once a frame: a new touch is Down,
	/// a held one Active, a lifted one Up for one frame before it is dropped.
	/// The provider is the one set, else a MonoInputProvider active in the scene, else the device's touches.
	/// </summary>
	public class InputController : IInputController
	{
		/// <summary>
		/// These are the tap limits used when no parser is set: seconds of accumulated frame time,
		/// and distance in the units of the modified positions.
		/// </summary>
		private const float MaxTapDuration = 0.5f;
		private const float MaxTapDistance = 20f;

		/// <summary>
		/// The shared instance is created lazily, on the first read of SharedStatus.
		/// </summary>
		private static InputController sharedInstance;

		/// <summary>
		/// The touches of the shared controller, as processed for the current frame.
		/// </summary>
		public static IInputControllerStatus SharedStatus
		{
			get
			{
				if (sharedInstance == null)
				{
					sharedInstance = new InputController();
				}
				return sharedInstance;
			}
		}

		private readonly IInputProvider standardProvider = new StandardInputProvider();
		private readonly List<CachedTouch> touches = new List<CachedTouch>();
		private IInputProvider inputProvider;
		private IInputModifier inputModifier;
		private IInputParser inputParser;
		/// <summary>
		/// Starting at -1 makes the first read calculate.
		/// </summary>
		private int calculatedFrame = -1;
		private ITouch[] activeTouches = new ITouch[0];
		private ITouch[] activePotentialTaps = new ITouch[0];

		public InputController()
		{
			MaxTouchCount = 5;
		}

		#region IInputControllerStatus implementation

		public event InputControllerUpdatedDelegate TouchesCalculatedEvent;
		public event InputControllerDelegate TouchStartedEvent;
		public event InputControllerDelegate TouchFinishedEvent;
		public event InputControllerDelegate TapFinishedEvent;

		public ITouch[] ActiveTouches
		{
			get
			{
				CalculateTouchesForFrame();
				return activeTouches;
			}
		}

		public int ActiveTouchCount { get { return ActiveTouches.Length; } }

		public ITouch[] ActivePotentialTaps
		{
			get
			{
				CalculateTouchesForFrame();
				return activePotentialTaps;
			}
		}

		public int ActivePotentialTapCount { get { return ActivePotentialTaps.Length; } }

		public int MaxTouchCount { get; set; }

		public InputProcessingBehaviourType ProcessingBehaviour { get; set; }

		public IInputProvider InputProvider
		{
			get
			{
				if (inputProvider != null)
				{
					return inputProvider;
				}
				// When no provider has been set, the scene is searched on every read of
				// InputProvider.
				MonoInputProvider sceneProvider = Object.FindObjectOfType<MonoInputProvider>();
				return sceneProvider != null && sceneProvider.isActiveAndEnabled ? sceneProvider : standardProvider;
			}
		}

		public IInputModifier InputModifier { get { return inputModifier; } }

		public IInputParser InputParser { get { return inputParser; } }

		public ITouch ActiveTouchForId(int id)
		{
			foreach (ITouch touch in ActiveTouches)
			{
				if (touch.TouchID == id)
				{
					return touch;
				}
			}
			return null;
		}

		public ITouch ActivePotentialTapForId(int id)
		{
			foreach (ITouch touch in ActivePotentialTaps)
			{
				if (touch.TouchID == id)
				{
					return touch;
				}
			}
			return null;
		}

		public bool TouchIsTap(ITouch touch)
		{
			if (inputParser != null)
			{
				return inputParser.TouchIsTap(touch);
			}
			// For example, a touch held 0.3 s that moved 12 units is a tap; one held 0.6 s is not.
			return touch.TapDuration <= MaxTapDuration && touch.TotalDistance <= MaxTapDistance;
		}

		#endregion

		#region IInputController implementation

		public void SetInputProvider(IInputProvider toObj)
		{
			inputProvider = toObj;
		}

		public void SetInputModifier(IInputModifier toObj)
		{
			inputModifier = toObj;
		}

		public void SetInputParser(IInputParser toObj)
		{
			inputParser = toObj;
		}

		public void CalculateTouches()
		{
			// The frame is recorded first, so an event handler below that reads ActiveTouches does
			// not start the calculation again.
			calculatedFrame = Time.frameCount;

			// Touches lifted last frame are gone now.
			touches.RemoveAll(t => !t.IsActive);

			SimpleTouch[] rawTouches = InputProvider.GetTouches();
			List<CachedTouch> started = new List<CachedTouch>();
			List<CachedTouch> seen = new List<CachedTouch>();
			// Once MaxTouchCount touches are matched, the remaining raw touches are ignored; any
			// cached touch among them is marked Up below.
			for (int i = 0; i < rawTouches.Length && seen.Count < MaxTouchCount; i++)
			{
				SimpleTouch raw = rawTouches[i];
				// The modifier runs before storing, so the Raw values are positions after
				// modification.
				Vector2 pos = inputModifier != null ? inputModifier.ModifyTouch(raw.touchPos) : raw.touchPos;
				bool lifted = raw.touchPhase == TouchPhase.Ended || raw.touchPhase == TouchPhase.Canceled;
				CachedTouch touch = touches.Find(t => t.TouchID == raw.touchId);
				if (touch == null)
				{
					touch = new CachedTouch();
					touch.SetID(raw.touchId);
					// A touch that begins and ends in the same frame is stored as Up, yet it still
					// raises TouchStartedEvent.
					touch.Set(pos, lifted ? TouchState.Up : TouchState.Down, 0f, Vector2.zero, pos);
					touches.Add(touch);
					started.Add(touch);
				}
				else
				{
					// The duration grows by Time.deltaTime each frame, and the start position is
					// kept.
					touch.Set(pos, lifted ? TouchState.Up : TouchState.Active, touch.TapDuration + Time.deltaTime, raw.touchDeltaPos, touch.InitialPosRaw);
				}
				seen.Add(touch);
			}

			// A touch the provider no longer reports has been lifted.
			foreach (CachedTouch touch in touches)
			{
				if (!seen.Contains(touch))
				{
					// The touch keeps its last position and gets a zero delta.
					touch.Set(touch.CurrentPosRaw, TouchState.Up, touch.TapDuration, Vector2.zero, touch.InitialPosRaw);
				}
			}

			List<ITouch> potentialTaps = new List<ITouch>();
			foreach (CachedTouch touch in touches)
			{
				touch.SetProcessingBehaviour(ProcessingBehaviour);
				// IsActive excludes Up, so a lifted touch is never a potential tap.
				if (touch.IsActive && TouchIsTap(touch))
				{
					potentialTaps.Add(touch);
				}
			}
			// This array also holds the touches that went Up this frame.
			activeTouches = touches.ToArray();
			activePotentialTaps = potentialTaps.ToArray();

			// The events fire after both arrays are built, so handlers see this frame's state.
			foreach (CachedTouch touch in started)
			{
				if (TouchStartedEvent != null)
				{
					TouchStartedEvent(touch);
				}
			}
			foreach (CachedTouch touch in touches)
			{
				if (touch.CurrentState != TouchState.Up)
				{
					continue;
				}
				if (TouchFinishedEvent != null)
				{
					TouchFinishedEvent(touch);
				}
				// For the same touch, TapFinishedEvent follows TouchFinishedEvent.
				if (TapFinishedEvent != null && TouchIsTap(touch))
				{
					TapFinishedEvent(touch);
				}
			}
			if (TouchesCalculatedEvent != null)
			{
				TouchesCalculatedEvent(activeTouches);
			}
		}

		#endregion

		private void CalculateTouchesForFrame()
		{
			if (calculatedFrame != Time.frameCount)
			{
				CalculateTouches();
			}
		}
	}
}
