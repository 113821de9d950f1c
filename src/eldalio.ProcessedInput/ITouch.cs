/*
 * Describes one tracked touch: its ID and state, its positions and deltas each given in processed
 * and raw form, its distances and tap duration, and the processing behaviour applied to it.
 */
using UnityEngine;

namespace eldalio.ProcessedInput
{
  public interface ITouch {
    int TouchID { get; }

    bool IsActive { get; }
  
    TouchState CurrentState { get; }
  
    Vector2 CurrentPos { get; }

    Vector2 CurrentPosRaw { get; }
  
    Vector2 InitialPos { get; }

    Vector2 InitialPosRaw { get; }

    Vector2 CurrentDelta { get; }

    Vector2 CurrentDeltaRaw { get; }

    Vector2 TotalDelta { get; }

    Vector2 TotalDeltaRaw { get; }

    float DeltaDistance { get; }

    float TotalDistance { get; }

    float TapDuration { get; }
  
    InputProcessingBehaviourType ProcessBehaviour { get; }
  }
}
