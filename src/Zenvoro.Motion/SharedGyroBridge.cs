#region using

using System;
using System.Collections.Generic;

using UnityEngine;

#endregion using
namespace Zenvoro.Motion
{
  /// <summary>
  /// "Singleton" utility to simplify management of the shared GyroBridge "instance".
  /// </summary>
  ///
  /// <remarks>
  /// Certain brands of phone manufacturers can have a significant performance impact if the gyro is
  /// shut off and turned back on again too frequently. To avoid that issue, this class presents a
  /// shared representation of a single GyroBridge instance to its "clients", which is to say any
  /// number of similar components.
  /// </remarks>
  public class SharedGyroBridge
  {

    #region constants
    #endregion constants

    #region fields

    /// <summary>
    /// Single instance of a GyroBridge shared by the components.
    /// </summary>
    static IGyro sharedGyro;

    /// <summary>
    /// List of components to track. When the list is empty, the GyroBridge can be shut down.
    /// </summary>
    static List<object> sharedRegistrants;
    #endregion fields

    #region Unity methods

    #endregion Unity methods

    #region public protected methods

    #endregion public protected methods

    #region private methods

    #endregion private methods

    #region public members

    /// <summary>
    /// Direct access to the single instance of a GyroBridge that is shared by the components.
    /// </summary>
    static IGyro SharedGyro
    {
      get
      {
        // Created on first access but not enabled here; only AddListener or SetGyroState turns it
        // on.
        if(sharedGyro == null)
          sharedGyro = new GyroBridge();

        return sharedGyro;
      }
    }

    public static IGyroStatus SharedStatus
    {
      get { return SharedGyro; }
    }

    /// <summary>
    /// Returns true only when the state changed and the bridge now reports it; returns false if it
    /// was already in that state. The listener list is not touched, so a later RemoveListener can
    /// still turn it off.
    /// </summary>
    public static bool SetGyroState(bool toState)
    {
      if(SharedGyro.Enabled != toState)
      {
        // SharedGyro on the line above has already created the instance, so the field is non-null
        // here.
        sharedGyro.Enabled = toState;
        return(sharedGyro.Enabled == toState);
      }

      return false;
    }

    /// <summary>
    /// Invoke this method to register as a client of the shared GyroBridge, and start it running if
    /// it is stopped. For instance, invoke this in an Awake() method so that a GyroBridge is
    /// available when the scene starts running.
    /// </summary>
    public static void AddListener(object key)
    {
      if(key == null)
        return;

      // Duplicate keys are ignored, so each client counts once however often it registers.
      if(sharedRegistrants == null)
        sharedRegistrants = new List<object>();
      else if(sharedRegistrants.Contains(key))
        return;

      sharedRegistrants.Add(key);


      if(sharedGyro == null)
        sharedGyro = new GyroBridge();


      if(sharedGyro.Enabled == false)
        sharedGyro.Enabled = true;
    }

    /// <summary>
    /// Invoke this method to signal that a client of the GyroBridge is finished with it. The user
    /// can invoke this in an OnDisable() method, for instance. If all clients have released the
    /// GyroBridge, calling this function will stop it.
    /// </summary>
    public static void RemoveListener(object key)
    {
      if(sharedRegistrants == null)
        return;

      sharedRegistrants.Remove(key);
      // Null entries are purged too; i-- rechecks the slot the removed entry vacated.
      for(int i = 0; i < sharedRegistrants.Count; i++)
      {
        if(sharedRegistrants[i] == null)
        {
          sharedRegistrants.RemoveAt(i);
          i--;
        }
      }

      if(sharedRegistrants.Count == 0)
      {
        // Dropping both list and bridge means the next AddListener creates a fresh GyroBridge.
        sharedRegistrants = null;

        if(sharedGyro != null)
        {
          sharedGyro.Enabled = false;
          sharedGyro = null;
        }
      }
    }
    #endregion public members
  }
}
