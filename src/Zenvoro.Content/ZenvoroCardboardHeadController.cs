#region using

using UnityEngine;

#endregion using
namespace Zenvoro.Content
{
  /// <summary>
  /// attached to Cardboard Head GO, controls Cardboard rendering of a registered camera, as well as
  /// its clone.
  /// </summary>
  [RequireComponent( typeof(GvrHead) )]
  public class ZenvoroCardboardHeadController
    : MonoBehaviour
  {
    public Camera CardboardCam;
    public Camera BackgroundCam;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

      if(BackgroundCam != null && CardboardCam != null)
      {
        // Set every frame so the background camera always renders first, one depth below the
        // Cardboard camera, even if that depth changes.
        BackgroundCam.depth = CardboardCam.depth - 1;
      }
    }
  }
}
