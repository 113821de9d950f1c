#region using

using UnityEngine;

#endregion using

namespace Zenvoro.Motion
{
  /// <summary>
  /// Component that turns its transform about an axis to the compass heading.
  /// </summary>
  public class CompassBehaviour : MonoBehaviour
  {

    #region fields

    /// <summary>
    /// the axis the transform turns about.
    /// </summary>
    public Vector3 RotationAxis = Vector3.up;

    /// <summary>
    /// use the true heading when the device knows it.
    /// </summary>
    public bool UseTrueIfAvailable = true;

    /// <summary>
    /// use the magnetic heading (when the true heading is not used).
    /// </summary>
    public bool UseMagnetic = true;

    /// <summary>
    /// work the magnetic heading out from the raw field and gravity vectors, so that it holds however the device is tilted.
    /// </summary>
    public bool UseGravityVector = false;

    /// <summary>
    /// seconds between readings of the compass.
    /// </summary>
    public float UpdateStep = 0.1f;

    /// <summary>
    /// degrees a second the transform turns towards the heading; 0 turns it at once.
    /// </summary>
    public float RotationRate = 90f;

    /// <summary>
    /// a heading further than this from the shown one is jumped to; 0 never jumps.
    /// </summary>
    public float JumpThreshold = 0f;

    /// <summary>
    /// turn the transform; when off, the heading is only read (for a GyroCompassBehaviour beside it).
    /// </summary>
    public bool ApplyRotation = true;

    CompassBridge compass;
    float lastReadTime;
    /// <summary>
    /// The heading the transform currently shows; it eases towards Heading.
    /// </summary>
    float? shownHeading;
    #endregion fields

    /// <summary>
    /// the heading last read, in degrees from north; null until the compass has given one.
    /// </summary>
    public float? Heading { get; private set; }

    #region Unity methods

    void Awake()
    {
      compass = new CompassBridge();
    }

    void OnEnable()
    {
      compass.Enabled = true;
    }

    void OnDisable()
    {
      compass.Enabled = false;
    }

    void Update()
    {
      // Reads every frame until there is a heading, then once per UpdateStep. A failed read keeps
      // the last heading.
      if(Heading == null || Time.time - lastReadTime >= UpdateStep)
      {
        lastReadTime = Time.time;
        var read = ReadHeading();
        if(read != null)
          Heading = read;
      }

      // With ApplyRotation off the heading is still read, so GyroCompassBehaviour can use it.
      if(Heading == null || ApplyRotation == false)
        return;

      // DeltaAngle takes the short way across north: from 350 to 10 is 20 degrees, not 340.
      if(shownHeading == null || RotationRate <= 0f
         || (JumpThreshold > 0f && Mathf.Abs(Mathf.DeltaAngle(shownHeading.Value, Heading.Value)) > JumpThreshold))
        shownHeading = Heading;
      else
        shownHeading = Mathf.MoveTowardsAngle(shownHeading.Value, Heading.Value, RotationRate * Time.deltaTime);

      // Replaces the whole local rotation every frame.
      transform.localRotation = Quaternion.AngleAxis(shownHeading.Value, RotationAxis);
    }
    #endregion Unity methods

    float? ReadHeading()
    {
      var data = compass.LastKnownData;
      // no reading yet
      if(data == null || data.Timestamp <= 0)
        return null;

      if(UseTrueIfAvailable && data.TrueHeadingAvailable)
        return data.TrueHeading;

      if(UseMagnetic == false)
        return null;

      // Gravity is zero while the gyro is off or missing; the magnetic heading is used then.
      var gravity = Input.gyro.gravity;
      if(UseGravityVector && gravity != Vector3.zero && data.RawVector != Vector3.zero)
        return TiltCompensatedHeading(data.RawVector, gravity) + compass.MagneticOffset;

      return data.MagneticHeading;
    }

    /// <summary>
    /// the heading of the device's top edge from the field and gravity vectors (device space):
    /// east is across the field and the vertical, north across the vertical and east.
    /// </summary>
    static float TiltCompensatedHeading(Vector3 field, Vector3 gravity)
    {
      var up = -gravity;
      var east = Vector3.Cross(field, up);
      var north = Vector3.Cross(up, east);
      // East.y 0 and north.y positive give 0; east.y positive and north.y 0 give 90.
      var heading = Mathf.Atan2(east.y, north.y) * Mathf.Rad2Deg;
      // Keeps the result in 0..360, e.g. -90 becomes 270.
      return heading < 0f ? heading + 360f : heading;
    }
  }
}
