/*
 * Answers IVRHelper queries from a lazily built list of SDK names that holds only "cardboard".
 * Each member reads IsSupported first, which also creates the list. CreateSDKGameObject makes sure
 * one scene object named ZenvoroCardboardSDK exists, reusing one found by name or instantiating it
 * from Resources. It then instantiates a head prefab, optionally parents it at zero local pose,
 * and hands back the head and the Camera on its child. ResetVRState removes the SDK object by the
 * same name.
 */
using System;
using System.Collections.Generic;

using Zenvoro.Motion;
using UnityEngine;

namespace Zenvoro.VR
{
  /// <summary>
  /// contains prefabs as well as loads them as necessary for use with one of the supported SDKS.
  /// VRHelper relies on this class.
  /// </summary>
  public class VRHelperImpl
    : IVRHelper
  {

    #region fields
    List<String> supportedSDKs;
    #endregion fields

    #region public methods
    public VRHelperImpl()
    {

    }

    #endregion public methods
    #region IVRHelper members

    public bool IsSupported
    {
      get
      {
        if(supportedSDKs == null)
        {
          // The list is built on first read, so the other members depend on this getter running
          // before they touch supportedSDKs.
          supportedSDKs = new List<String>();
          supportedSDKs.Add("cardboard");
        }

        return supportedSDKs.Count > 0;
      }
    }

    public string DefaultSDK
    {
      get
      {
        if(IsSupported == false)
          return null;

        return supportedSDKs[0];
      }
    }

    public String[] SupportedSDKs
    {
      get
      {
        if(IsSupported == false)
          return new String[0];

        return supportedSDKs.ToArray();
      }
    }

    public String[] AvailableSDKs
    {
      get
      {
        if(IsSupported == false)
          return new String[0];

        // A copy is filtered so supportedSDKs itself is not changed.
        var sdks = new List<String>(supportedSDKs);
        sdks.RemoveAll(sdk=>!SDKIsAvailable(sdk));
        return sdks.ToArray();
      }
    }

    public bool SDKIsSupported(string sdk)
    {
      if(string.IsNullOrEmpty(sdk))
        return false;

      if(IsSupported == false)
        return false;

      // The name is lower-cased before matching, so "Cardboard" matches the lowercase entry.
      if(supportedSDKs.Contains(sdk.ToLower()) == false)
        return false;

      return true;
    }

    public bool SDKIsAvailable(string sdk)
    {
      if(SDKIsSupported(sdk) == false)
        return false;

      switch(sdk.ToLower())
      {
        // This case adds no check, so every supported name counts as available.
        case "cardboard":


          break;

        default:
          break;
      }

      return true;
    }

    public void ResetVRState()
    {
      if(IsSupported == false)
        return;

      for(int i = 0; i < supportedSDKs.Count; i++)
      {
        var sdk = supportedSDKs[i];
        switch(sdk.ToLower())
        {
          case "cardboard":
            {
              // Found by name, so it must match the name given to the instance in
              // CreateSDKGameObject.
              var sdkGO = GameObject.Find("ZenvoroCardboardSDK");
              if(sdkGO != null)
                GameObject.DestroyImmediate(sdkGO);
            }
            break;
        }
      }
    }

    public bool CreateSDKGameObject(string sdk, out GameObject vrGO, out Camera primaryCam, Transform attachToTransform)
    {
      vrGO = null;
      primaryCam = null;

      if(SDKIsAvailable(sdk) == false)
        return false;

      switch(sdk.ToLower())
      {
        case "cardboard":
    {
      GameObject cPrefab, sPrefab;
      // An existing SDK object is reused so repeated calls do not create duplicates; if the
      // resource fails to load, the head is still created without it.
      sPrefab = GameObject.Find("ZenvoroCardboardSDK");
      if(sPrefab == null)
      {
        sPrefab = Resources.Load<GameObject>("Prefabs/Cardboard/ZenvoroCardboardSDK");
        if(sPrefab != null)
        {
          sPrefab = GameObject.Instantiate<GameObject>(sPrefab);
          sPrefab.name = "ZenvoroCardboardSDK";
        }
      }

      cPrefab = Resources.Load<GameObject>("Prefabs/Cardboard/ZenvoroCardboardHead");

      // A missing head prefab returns false with both out values left null.
      if(cPrefab == null)
        return false;

      cPrefab = GameObject.Instantiate<GameObject>(cPrefab);

      if(attachToTransform != null)
      {
        // Setting parent keeps the world pose, so the local pose is zeroed afterwards to sit
        // exactly on the target.
        cPrefab.transform.parent = attachToTransform;

        cPrefab.transform.localPosition = Vector3.zero;
        cPrefab.transform.localRotation = Quaternion.identity;
      }

      vrGO = cPrefab;
      // The head prefab is expected to have a child named Camera carrying a Camera component.
      primaryCam = cPrefab.transform.FindChild("Camera").GetComponent<Camera>();
      return true;
    }
      }

      // Reached for a supported name that has no case in the switch above.
      return false;
    }
    #endregion IVRHelper members
  }
}
