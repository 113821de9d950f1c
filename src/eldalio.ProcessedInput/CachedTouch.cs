/*
 * Holds one touch's raw values, which the controller writes through the Set methods. The getters
 * without Raw apply the processing behaviour: they mirror positions across the screen and negate
 * deltas on each inverted axis. Distances are magnitudes, so they come from the raw values.
 */
using UnityEngine;

namespace eldalio.ProcessedInput
{
	/// <summary>
	/// A processed touch: keeps the raw values and gives them back in the current processing behaviour.
	/// </summary>
	public class CachedTouch : ITouch
	{
		private int touchID;
		private TouchState currentState = TouchState.Inactive;
		private Vector2 currentPosRaw;
		private Vector2 initialPosRaw;
		private Vector2 currentDeltaRaw;
		private float tapDuration;
		private InputProcessingBehaviourType processBehaviour = InputProcessingBehaviourType.None;

		#region ITouch implementation

		public int TouchID { get { return touchID; } }

		/// <summary>
		/// Down and Active count as active; Up and Inactive do not.
		/// </summary>
		public bool IsActive { get { return currentState == TouchState.Down || currentState == TouchState.Active; } }

		public TouchState CurrentState { get { return currentState; } }

		public Vector2 CurrentPos { get { return ProcessPos(currentPosRaw); } }

		public Vector2 CurrentPosRaw { get { return currentPosRaw; } }

		public Vector2 InitialPos { get { return ProcessPos(initialPosRaw); } }

		public Vector2 InitialPosRaw { get { return initialPosRaw; } }

		public Vector2 CurrentDelta { get { return ProcessDelta(currentDeltaRaw); } }

		public Vector2 CurrentDeltaRaw { get { return currentDeltaRaw; } }

		public Vector2 TotalDelta { get { return ProcessDelta(TotalDeltaRaw); } }

		/// <summary>
		/// The total delta comes from the two positions, not from summing the per-frame deltas.
		/// </summary>
		public Vector2 TotalDeltaRaw { get { return currentPosRaw - initialPosRaw; } }

		public float DeltaDistance { get { return currentDeltaRaw.magnitude; } }

		public float TotalDistance { get { return TotalDeltaRaw.magnitude; } }

		public float TapDuration { get { return tapDuration; } }

		public InputProcessingBehaviourType ProcessBehaviour { get { return processBehaviour; } }

		#endregion

		public void SetID(int id)
		{
			touchID = id;
		}

		/// <summary>
		/// initialRaw is passed on every call; the controller passes back the existing
		/// InitialPosRaw to keep the start point.
		/// </summary>
		public void Set(Vector2 posRaw, TouchState state, float duration, Vector2 deltaRaw, Vector2 initialRaw)
		{
			currentPosRaw = posRaw;
			currentState = state;
			tapDuration = duration;
			currentDeltaRaw = deltaRaw;
			initialPosRaw = initialRaw;
		}

		public void SetCurrentState(TouchState state)
		{
			currentState = state;
		}

		public void SetProcessingBehaviour(InputProcessingBehaviourType behaviour)
		{
			processBehaviour = behaviour;
		}

		private bool InvertsX { get { return processBehaviour == InputProcessingBehaviourType.InvertedX || processBehaviour == InputProcessingBehaviourType.InvertedXY; } }

		private bool InvertsY { get { return processBehaviour == InputProcessingBehaviourType.InvertedY || processBehaviour == InputProcessingBehaviourType.InvertedXY; } }

		private Vector2 ProcessPos(Vector2 pos)
		{
			// With InvertedX and Screen.width 1080, a raw x of 100 comes back as 980.
			return new Vector2(InvertsX ? Screen.width - pos.x : pos.x, InvertsY ? Screen.height - pos.y : pos.y);
		}

		private Vector2 ProcessDelta(Vector2 delta)
		{
			// With InvertedXY, a delta of (5, -3) becomes (-5, 3).
			return new Vector2(InvertsX ? -delta.x : delta.x, InvertsY ? -delta.y : delta.y);
		}
	}
}
