/*
 * Reports which VR SDKs are supported and which are available. It also creates a named SDK's
 * object and camera under a parent transform, and resets VR state.
 */
using UnityEngine;
using Gvr.Internal;
using Zenvoro.Content;

namespace Zenvoro.VR
{
  public interface IVRHelper {
  	bool IsSupported { get; }

  	string DefaultSDK { get; }

  	string[] SupportedSDKs { get; }

  	string[] AvailableSDKs { get; }

  	bool SDKIsSupported(string sdk);

  	bool SDKIsAvailable(string sdk);
  
  	bool CreateSDKGameObject(string sdk, out GameObject vrGO, out Camera primaryCam, Transform attachToTransform);

  	void ResetVRState();
  }
}
