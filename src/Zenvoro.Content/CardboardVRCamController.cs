/*
 * Drives a Cardboard viewer and head component for a given GameObject, exposing stereo and
 * head-tracking switches and raising their change events only when the state read back after a set
 * differs from the state before it. The viewer is found lazily by a scene-wide search on first use
 * of SDK, and the click handler is attached at that moment. Enabling head tracking parks the child
 * CameraController in mode None and remembers its earlier mode, which disabling restores. Unload
 * detaches the handler, turns VR mode off, destroys the viewer object and restores the frame rate
 * captured at construction.
 */
#region using

using System;

using UnityEngine;
using Zenvoro.VR;

#endregion using

namespace Zenvoro.Content
{
  public class CardboardVRCamController
    : ICameraController,
      IUnloadableCameraController,
      IVRCamController
  {

    #region fields

    GameObject vrGO;
    GvrHead cHead;
    CameraControlMode? prevControlMode;
    int? initialFrameRate;
    #endregion fields

    #region properties

    public CardboardVRCamController(GameObject vrGO)
    {
      this.vrGO = vrGO;

      // Passing true includes inactive children; with a null vrGO the head stays null, so
      // HeadTrackingEnabled reads false and its setter does nothing.
      this.cHead = vrGO != null ? vrGO.GetComponentInChildren< GvrHead > ( true ) : null;
      // Captured here so Unload can put the frame rate back after the viewer is destroyed.
      this.initialFrameRate = Application.targetFrameRate;
    }

    GvrViewer sdk;
    GvrViewer SDK
    {
      // The search repeats on each access until a viewer is found; after Unload clears sdk, the
      // next access searches again and subscribes again.
      get{ if(sdk == null && vrGO != null)
        {
          sdk = GameObject.FindObjectOfType< GvrViewer > ( );

          if(sdk != null)
            sdk.OnTrigger += OnCardboardDeviceClick;
        }
        return sdk;
      }
    }

    CameraController camController;
    CameraController CamController
    {
      get{ if(camController == null && vrGO != null)
          camController = vrGO.GetComponentInChildren<CameraController> ( true );
        return camController;
      }
    }
    #endregion properties

    #region events

    public String SDKName
    {
      get{ return "cardboard"; }
    }

    public bool StereoEnabled
    {
      get
      {
        return SDK != null && SDK.VRModeEnabled;
      }
      set
      {
        if(SDK != null)
        {
          // State is read back after the set, so the event fires only if the viewer actually
          // changed mode.
          var wasVrEnabled = StereoEnabled;
          SDK.VRModeEnabled = value;
          var isVrEnabled = StereoEnabled;

          if(wasVrEnabled != isVrEnabled
             && StereoModeChangedEvent != null)
            StereoModeChangedEvent(this, isVrEnabled);
        }
      }
    }

    public bool HeadTrackingEnabled
    {
      get
      {
        if(cHead != null)
          return cHead.trackPosition || cHead.trackRotation;

        return false;
      }
      set
      {
        if(cHead != null)
        {
          var wasHeadTrackingEnabled = HeadTrackingEnabled;

          if(value != wasHeadTrackingEnabled)
          {
            if(value == true)
            {
              if(CamController != null)
              {
                prevControlMode = CamController.ControlMode;

                // An existing None mode is still recorded, so disabling later restores None.
                if(prevControlMode != CameraControlMode.None)
                {
                  CamController.SetControlMode(CameraControlMode.None);
                  CamController.Rotation = Quaternion.identity;
                }
              }
            }
            else
              // reset to zero, as otherwise rotation would persist
            {
              cHead.transform.localRotation = Quaternion.identity;
              if(CamController != null
                 && prevControlMode != null)
              {
                // Clearing the saved mode afterwards keeps a second disable from applying it
                // again.
                CamController.SetControlMode(prevControlMode.Value);
                prevControlMode = null;
              }
            }
          }
          // Both flags are written even when the branch above is skipped. For example, if only
          // trackRotation was on and value is true, both become true and no event fires, since the
          // getter reads true both times.
          cHead.trackPosition = value;
          cHead.trackRotation = value;

          var isHeadTrackingEnabled = HeadTrackingEnabled;
          if(wasHeadTrackingEnabled != isHeadTrackingEnabled
             && HeadTrackingModeChangedEvent != null)
            HeadTrackingModeChangedEvent(this, isHeadTrackingEnabled);
        }
      }
    }

    public event Action<IVRCamController, Boolean> HeadTrackingModeChangedEvent;
    public event Action<IVRCamController, Boolean> StereoModeChangedEvent;
    public event Action VRDeviceClickTriggeredEvent;

    public void Unload()
    {
      if(SDK != null)
      {
        // The SDK getter above has ensured the field is set, so the field is used directly.
        sdk.OnTrigger -= OnCardboardDeviceClick;
        sdk.VRModeEnabled = false;

        GameObject.DestroyImmediate(sdk.gameObject);
        sdk = null;

        if(initialFrameRate != null)
          Application.targetFrameRate = initialFrameRate.Value;
      }
    }
    #endregion events

    #region private methods

    void OnCardboardDeviceClick()
    {
      // Clicks are forwarded only while head tracking is on.
      if(!HeadTrackingEnabled)
        return;

      if(VRDeviceClickTriggeredEvent != null)
        VRDeviceClickTriggeredEvent();
    }
    #endregion private methods
  }
}
