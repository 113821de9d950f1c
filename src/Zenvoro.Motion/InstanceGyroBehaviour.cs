#region using

using UnityEngine;

#endregion using

namespace Zenvoro.Motion
{
  /// <summary>
  /// Component for a single, isolated instance of a GyroBridge.
  /// </summary>
  public class InstanceGyroBehaviour : GyroBehaviour
  {

    #region fields

    GyroBridge gyroBridge;
    #endregion

    #region Unity methods
    /// <summary>
    /// interface for accessing gyro status.
    /// </summary>
    protected override IGyroStatus gyro
    {
      get { return gyroBridge; }
    }

    protected override void Awake()
    {
      base.Awake();
      // Each component owns a private bridge, so enabling or disabling it affects no other
      // component.
      this.gyroBridge = new GyroBridge();
    }

    /// <summary>
    /// The gyro runs only while this component is enabled.
    /// </summary>
    void OnEnable()
    {
      if(gyroBridge != null)
        gyroBridge.Enabled = true;
    }

    void OnDisable()
    {
      if(gyroBridge != null)
        gyroBridge.Enabled = false;
    }
    #endregion

  }
}
