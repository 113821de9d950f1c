/*
 * Wraps Unity's gyroscope and turns its attitude into a Unity-space rotation, caching both the
 * support check and the Gyroscope reference. Rotation is built as user offset × bearing offset ×
 * fixed axis offset × (attitude × calibration). The bearing offset is captured on the first
 * Rotation read while the gyro is Running, which cancels the initial heading, and it is cleared
 * whenever Enabled changes so the next running read captures it afresh. When the device has no
 * gyroscope, reads fall back to identity, zero or false.
 */
#region using

using System;

using UnityEngine;

using NullableVec3 = System.Nullable<UnityEngine.Vector3>;

#endregion using

namespace Zenvoro.Motion
{
  public class GyroBridge
    : IGyroStatus,
      IGyro
  {

    #region fields

    Gyroscope cachedGyro;
    /// <summary>
    /// The support flag is queried once and reused for the lifetime of the instance.
    /// </summary>
    bool? cachedSupportedVal;

    /// <summary>
    /// Null until captured on a running read; see Rotation.
    /// </summary>
    Quaternion? brngOffset;

    /// <summary>
    /// user input offset (when touching screen for example)
    /// </summary>
    Quaternion quatRotOffset = Quaternion.identity;

    bool applyCalibration = true;

    /// <summary>
    /// Applied leftmost in CalculateUnityRotation, after the attitude has been calibrated.
    /// </summary>
    Quaternion unitySpaceOffset = Quaternion.Euler(90, 90, 0);
    #endregion fields

    #region Unity methods

    #endregion Unity methods

    #region public protected methods

    #endregion public protected methods

    #region private methods

    #endregion private methods

    #region public members

    #endregion public members

    #region IGyro members

    #endregion IGyro members

    #region IGyroStatus

    Gyroscope gyro
    {
      get
      {
        // The gyroscope is fetched only when supported, otherwise this stays null and Attitude,
        // Enabled and Gravity return their fallbacks.
        if(cachedGyro == null
            && Supported)
          cachedGyro = Input.gyro;

        return cachedGyro;
      }

    }

    public bool Supported
    {
      get
      {
        if(cachedSupportedVal == null)
          cachedSupportedVal = SystemInfo.supportsGyroscope;


        return cachedSupportedVal.Value;
      }
    }

    public Quaternion Attitude
    {
      get
      {
        if(gyro == null)
        {
          return Quaternion.identity;
        }

        return gyro.attitude;
      }
    }

    public bool Enabled
    {
      get
      {
        if(gyro == null)
          return false;

        return gyro.enabled;
      }

      set
      {
        if(gyro == null)
          return;
        if(gyro.enabled == value)
          return;

        // Clearing the bearing forces a new heading capture on the next running Rotation read.
        gyro.enabled = value;
        // invalidate
        brngOffset = null;
      }
    }

    public bool Running
    {
      get
      {
        if(Enabled == false)
        {
          return false;
        }

        var att = Attitude;
        // An all-zero quaternion is taken to mean the sensor has not delivered data yet.
        if(att.x == 0 && att.y == 0 && att.z == 0 && att.w == 0)
          return false;

        return true;
      }
    }

    public Vector3 Gravity
    {
      get
      {
        if(gyro == null)
          return Vector3.zero;

        return gyro.gravity;
      }  // in unity space -> can apply to transform#
    }

    public Quaternion Rotation
    {
      get
      {
        var unitySpaceSensors = CalculateUnityRotation();

        if(Running
           && brngOffset == null)
        {
          // The offset undoes the current yaw; for example, a reading that is a pure 30° yaw
          // becomes Euler(0,-30,0) × that reading, which is identity.
          this.brngOffset = Quaternion.Euler(0, -unitySpaceSensors.eulerAngles.y, 0);
        }

        if(brngOffset != null)
        {
          unitySpaceSensors = brngOffset.Value * unitySpaceSensors;
        }

        // The user offset is applied outermost, on top of the bearing correction.
        unitySpaceSensors = quatRotOffset * unitySpaceSensors;

        return unitySpaceSensors;
      }
    }

    public Quaternion RotationOffset
    {
      get
      {
        return quatRotOffset;
      }
      set
      {
        quatRotOffset = value;
      }
    }

    Quaternion CalculateUnityRotation()
    {
      Quaternion unityCoords;
      if(applyCalibration == false)
        unityCoords = Attitude;
      else
        unityCoords = Attitude * GetCalibration();

      unityCoords = unitySpaceOffset * unityCoords;

      return unityCoords;
    }

    /// <summary>
    /// Every branch, including the final fallthrough, returns (0,0,1,0), which is a 180° turn about
    /// z, so the result does not depend on platform or orientation.
    /// </summary>
    Quaternion GetCalibration()
    {
      if(Application.platform == RuntimePlatform.IPhonePlayer)
      {
        if(Screen.orientation == ScreenOrientation.LandscapeLeft)
          return new Quaternion(0, 0, 1, 0);
        if(Screen.orientation == ScreenOrientation.LandscapeRight)
          return new Quaternion(0, 0, 1, 0);
        if(Screen.orientation == ScreenOrientation.Portrait)
          return new Quaternion(0, 0, 1, 0);
        if(Screen.orientation == ScreenOrientation.PortraitUpsideDown)
          return new Quaternion(0, 0, 1, 0);
      }
      else if(Application.platform == RuntimePlatform.Android)
      {
        if(Screen.orientation == ScreenOrientation.LandscapeLeft)
          return new Quaternion(0, 0, 1, 0);
        if(Screen.orientation == ScreenOrientation.LandscapeRight)
          return new Quaternion(0, 0, 1, 0);
        if(Screen.orientation == ScreenOrientation.Portrait)
          return new Quaternion(0, 0, 1, 0);
        if(Screen.orientation == ScreenOrientation.PortraitUpsideDown)
          return new Quaternion(0, 0, 1, 0);
      }
      else
      {
        return new Quaternion(0, 0, 1, 0);
      }
      return new Quaternion(0, 0, 1, 0);
    }
    #endregion IGroStatus members
  }
}
