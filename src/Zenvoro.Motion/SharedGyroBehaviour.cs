#region using

using UnityEngine;

#endregion using

namespace Zenvoro.Motion
{
  /// <summary>
  /// Component for sharing a GyroBridge instance with other components.
  /// </summary>
  public class SharedGyroBehaviour : GyroBehaviour
  {

    #region fields
    #endregion fields

    #region Unity methods

    /// <summary>
    /// interface for accessing gyro status.
    /// </summary>
    protected override IGyroStatus gyro
    {
      get { return SharedGyroBridge.SharedStatus; }
    }

    /// <summary>
    /// The shared gyro starts with the first listener and stops only after the last listener is
    /// removed.
    /// </summary>
    void OnEnable()
    {
      SharedGyroBridge.AddListener(this);
    }

    void OnDisable()
    {
      SharedGyroBridge.RemoveListener(this);
    }
    #endregion
  }
}
