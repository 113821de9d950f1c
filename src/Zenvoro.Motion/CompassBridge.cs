/*
 * Wraps Unity's Input.compass and adds two user offsets, one for the magnetic heading and one for
 * the true heading, each kept in the 0 to 360 range. Offsets change either by a delta or by naming
 * the heading the current raw reading should show. LastKnownData adds them on every read, so an
 * offset change shows in the next snapshot.
 */
#region using

using UnityEngine;

#endregion using

namespace Zenvoro.Motion
{
  /// <summary>
  /// The device compass (Input.compass) with user offsets on its magnetic and true headings.
  /// </summary>
  public class CompassBridge
    : ICompassStatus,
      ICompass
  {

    #region fields

    float magneticOffset;
    float trueOffset;
    #endregion fields

    #region ICompassStatus

    /// <summary>
    /// Read from Input.compass on every access instead of being stored, so each property always
    /// sees Unity's current compass.
    /// </summary>
    Compass compass
    {
      get { return Input.compass; }
    }

    /// <summary>
    /// Turns the device compass itself on or off. While it is off, LastKnownData returns null.
    /// </summary>
    public bool Enabled
    {
      get { return compass.enabled; }
      set { compass.enabled = value; }
    }

    /// <summary>
    /// the last reading of the compass, with the offsets applied; null while the compass is off.
    /// </summary>
    public ICompassInfo LastKnownData
    {
      get
      {
        if(Enabled == false)
          return null;

        // Builds a new snapshot on each call. For example, a raw magnetic heading of 350 with an
        // offset of 20 gives WrapDegrees(370), which is 10.
        return new CompassInfo(
          WrapDegrees(compass.magneticHeading + magneticOffset),
          WrapDegrees(compass.trueHeading + trueOffset),
          // the true heading is only known while the location service runs
          Input.location.status == LocationServiceStatus.Running,
          compass.timestamp,
          compass.rawVector);
      }
    }
    #endregion ICompassStatus

    #region ICompass

    public float MagneticOffset
    {
      get { return magneticOffset; }
      // Wrapped on set, so an offset of -30 is stored as 330.
      set { magneticOffset = WrapDegrees(value); }
    }

    public float TrueOffset
    {
      get { return trueOffset; }
      set { trueOffset = WrapDegrees(value); }
    }

    public void IncrementMagneticHeadingOffset(float byDegrees)
    {
      MagneticOffset = magneticOffset + byDegrees;
    }

    public void SetMagneticHeadingToValue(float toDegrees)
    {
      // Chooses the offset so that the current raw reading plus the offset equals toDegrees. For
      // example, a reading of 100 and a target of 90 gives -10, which is stored as 350, and 100 +
      // 350 wraps to 90.
      MagneticOffset = toDegrees - compass.magneticHeading;
    }

    public void IncrementTrueHeadingOffset(float byDegrees)
    {
      TrueOffset = trueOffset + byDegrees;
    }

    public void SetTrueHeadingToValue(float toDegrees)
    {
      TrueOffset = toDegrees - compass.trueHeading;
    }
    #endregion ICompass

    static float WrapDegrees(float degrees)
    {
      // C#'s % keeps the sign of the dividend, so -30 % 360 is -30 and the next line adds 360 to
      // give 330; 725 gives 5.
      degrees %= 360f;
      return degrees < 0f ? degrees + 360f : degrees;
    }

    /// <summary>
    /// Immutable snapshot of one reading, because its setters are private.
    /// </summary>
    class CompassInfo : ICompassInfo
    {
      public CompassInfo(float magneticHeading, float trueHeading, bool trueHeadingAvailable, double timestamp, Vector3 rawVector)
      {
        MagneticHeading = magneticHeading;
        TrueHeading = trueHeading;
        TrueHeadingAvailable = trueHeadingAvailable;
        Timestamp = timestamp;
        RawVector = rawVector;
      }

      public float MagneticHeading { get; private set; }

      public float TrueHeading { get; private set; }

      public bool TrueHeadingAvailable { get; private set; }

      public double Timestamp { get; private set; }

      public Vector3 RawVector { get; private set; }
    }
  }
}
