#region using

using UnityEngine;

#endregion using

namespace Zenvoro.VR
{
  /// <summary>
  /// Singleton access to VR resources.
  /// </summary>
  public class VRHelper
  {

    #region fields
    static IVRHelper cachedInstance;
    #endregion fields

    /// <summary>
    /// Shared reference to a VRHelper class.
    /// </summary>
    public static IVRHelper SharedInstance
    {
      get
      {
        // Created on first access and returned unchanged for every later call.
        if(cachedInstance == null)
          cachedInstance = new VRHelperImpl();

        return cachedInstance;
      }
    }
  }
}
