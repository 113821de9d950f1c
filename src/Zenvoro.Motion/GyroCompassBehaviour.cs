#region using

using UnityEngine;

#endregion using

namespace Zenvoro.Motion
{
  /// <summary>
  /// Component that keeps the shared gyro's bearing on the compass heading: the gyro turns the
  /// transform smoothly, and the compass beside it corrects where the gyro's north is.
  /// </summary>
  [RequireComponent( typeof(CompassBehaviour) )]
  public class GyroCompassBehaviour : MonoBehaviour
  {

    #region fields

    /// <summary>
    /// correct the bearing only while the device is held still.
    /// </summary>
    public bool WaitForIdle = true;

    /// <summary>
    /// seconds from the start during which the bearing is set straight to the compass.
    /// </summary>
    public float CalculateOffsetDuration = 2.0f;

    /// <summary>
    /// degrees a second the bearing is corrected by, after that.
    /// </summary>
    public float OffsetRate = 15.0f;

    /// <summary>
    /// a correction larger than this is made at once; 0 never jumps.
    /// </summary>
    public float OffsetJumpAngle = 0.0f;

    /// <summary>
    /// degrees a second under which the device counts as still.
    /// </summary>
    public float IdleAngleThreshold = 15.0f;

    CompassBehaviour compass;
    /// <summary>
    /// The bearing correction in degrees, within -180..180; null until a frame where the gyro runs
    /// and the compass has a heading.
    /// </summary>
    float? offset;
    float startTime;
    Quaternion? lastRawRotation;
    #endregion fields

    #region Unity methods

    void Awake()
    {
      compass = GetComponent<CompassBehaviour>();
    }

    void OnEnable()
    {
      SharedGyroBridge.AddListener(this);
      // The compass then only reads; the gyro's offset does the turning.
      compass.ApplyRotation = false;

      offset = null;
      lastRawRotation = null;
      startTime = Time.time;
    }

    void OnDisable()
    {
      var gyro = SharedGyroBridge.SharedStatus as IGyro;
      // Cleared only if this component set one.
      if(offset != null)
        gyro.RotationOffset = Quaternion.identity;

      SharedGyroBridge.RemoveListener(this);
      compass.ApplyRotation = true;
    }

    void Update()
    {
      var gyro = SharedGyroBridge.SharedStatus as IGyro;
      if(gyro.Running == false || compass.Heading == null)
        return;

      // the gyro's rotation without the correction made so far
      var rawRotation = Quaternion.Inverse(gyro.RotationOffset) * gyro.Rotation;
      // Measured on the uncorrected rotation, so corrections do not count as movement. The first
      // frame, or a zero deltaTime, counts as still.
      var turnRate = lastRawRotation == null || Time.deltaTime <= 0f
        ? 0f
        : Quaternion.Angle(lastRawRotation.Value, rawRotation) / Time.deltaTime;
      lastRawRotation = rawRotation;

      // DeltaAngle(0, x) wraps into -180..180: heading 10 and gyro yaw 350 give 20.
      var target = Mathf.DeltaAngle(0f, compass.Heading.Value - rawRotation.eulerAngles.y);
      // For the first CalculateOffsetDuration seconds the bearing follows the compass exactly.
      if(offset == null || Time.time - startTime < CalculateOffsetDuration)
        offset = target;
      else if(WaitForIdle == false || turnRate < IdleAngleThreshold)
      {
        if(OffsetJumpAngle > 0f && Mathf.Abs(Mathf.DeltaAngle(offset.Value, target)) > OffsetJumpAngle)
          offset = target;
        else
          offset = Mathf.MoveTowardsAngle(offset.Value, target, OffsetRate * Time.deltaTime);
      }

      // Only the yaw is corrected, and any other RotationOffset is replaced each frame.
      gyro.RotationOffset = Quaternion.Euler(0, offset.Value, 0);
    }
    #endregion Unity methods
  }
}
