#region using

using UnityEngine;

#endregion using

namespace Zenvoro.Motion
{
  /// <summary>
  /// Base component that turns its transform as a gyro's rotation turns.
  /// Subclasses choose which gyro: an instance of their own, or the shared one.
  /// </summary>
  public abstract class GyroBehaviour : MonoBehaviour
  {

    #region fields

    /// <summary>
    /// apply the gyro to the world rotation, rather than to the local rotation.
    /// </summary>
    public bool ApplyToWorldRotation = false;

    /// <summary>
    /// follow the bearing only (the rotation about the vertical axis).
    /// </summary>
    public bool HorizontalOnly = false;

    /// <summary>
    /// how fast the transform follows the gyro; 0 follows it at once.
    /// </summary>
    public float Rate = 0f;

    /// <summary>
    /// Rate is in degrees a second, rather than a fraction of the way a second.
    /// </summary>
    public bool RateIsDegrees = false;

    /// <summary>
    /// keep the rotation the transform had when the gyro started, as an offset to the gyro's rotation.
    /// </summary>
    public bool CalculateOffsetAtStart = false;

    /// <summary>
    /// Taken on the first running frame with CalculateOffsetAtStart on, then reused; it is never
    /// cleared here.
    /// </summary>
    Quaternion? startOffset;
    #endregion fields

    /// <summary>
    /// interface for accessing gyro status.
    /// </summary>
    protected abstract IGyroStatus gyro { get; }

    #region Unity methods

    protected virtual void Awake()
    {
    }

    void Update()
    {
      var status = gyro;
      // The transform is left alone until the gyro reports an attitude.
      if(status.Running == false)
        return;

      var target = status.Rotation;
      if(HorizontalOnly)
        target = Quaternion.Euler(0, target.eulerAngles.y, 0);

      var current = ApplyToWorldRotation ? transform.rotation : transform.localRotation;
      if(CalculateOffsetAtStart)
      {
        if(startOffset == null)
          startOffset = current;

        // The start rotation on the left, so the gyro's turn is applied within the frame the
        // transform started in.
        target = startOffset.Value * target;
      }

      if(Rate > 0f)
      {
        // Slerp clamps t to 0..1: Rate 2 at 60 frames a second moves a thirtieth of the remaining
        // way each frame, slowing as it nears the target.
        float deltaRate = Rate * Time.deltaTime;
        if(RateIsDegrees)
          target = Quaternion.RotateTowards(current, target, deltaRate);
        else
          target = Quaternion.Slerp(current, target, deltaRate);
      }

      if(ApplyToWorldRotation)
        transform.rotation = target;
      else
        transform.localRotation = target;
    }
    #endregion Unity methods
  }
}
