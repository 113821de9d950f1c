#region using

using UnityEngine;

#endregion using

namespace Zenvoro.Rendering
{

  /// <summary>
  /// Attach to any camera to gain access to its event messages.
  /// </summary>
  public class CameraEventBroadcaster
    : MonoBehaviour
  {

    #region events
    /// <summary>
    /// Standard camera event.
    /// </summary>
    public delegate void CameraDelegate(Camera cam);

    /// <summary>
    /// Attach an event listener, OnPreCullEvent, to the CameraEventBroadcaster.
    /// </summary>
    public event CameraDelegate OnPreCullEvent;

    /// <summary>
    /// Attach an event listener, OnPreRenderEvent, to the CameraEventBroadcaster.
    /// </summary>
    public event CameraDelegate OnPreRenderEvent;

    /// <summary>
    /// Attach an event listener, OnPostRenderEvent, to the CameraEventBroadcaster.
    /// </summary>
    public event CameraDelegate OnPostRenderEvent;

    #endregion events

    #region fields

    Camera cachedCam;
    #endregion fields

    #region properties

    Camera Cam
    {
      // Fetched again while null, so listeners receive null if no Camera is on this object.
      get{ if(cachedCam == null)
          cachedCam = GetComponent<Camera>();
        return cachedCam;
      }
    }

    #endregion properties
    #region Unity methods
    /// <summary>
    /// Unity sends these only to a camera's own GameObject; each forwards that camera, and the null
    /// check skips the call when nobody is subscribed.
    /// </summary>
    void OnPreCull()
    {
      if(OnPreCullEvent != null)
        OnPreCullEvent(Cam);
    }
    void OnPreRender()
    {
      if(OnPreRenderEvent != null)
        OnPreRenderEvent(Cam);
    }
    void OnPostRender()
    {
      if(OnPostRenderEvent != null)
        OnPostRenderEvent(Cam);
    }
    #endregion
  }
}
