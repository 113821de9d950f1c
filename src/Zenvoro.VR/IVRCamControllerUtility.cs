/*
 * Creates a VR camera controller for a named SDK and object.
 */
using Zenvoro.Content;
using Gvr.Internal;
using UnityEngine;

namespace Zenvoro.VR
{

  public interface IVRCamControllerUtility {
    IVRCamController CreateVRCamController(string sdk, GameObject vrGO, Camera vrCam);
  }
}
