// Stand-in for the Google VR SDK for Unity (Cardboard): the viewer that switches stereo rendering and
// reports the Cardboard trigger, the head that follows the device's pose, and the controller state type.
// A plain device: nothing is rendered in stereo, the head has no sensors of its own (it only holds its
// tracking flags), and the trigger is a press of the primary mouse button, as in the editor.
using System;
using UnityEngine;

public class GvrViewer : MonoBehaviour
{
    // Stereo rendering is on until switched off, as in the SDK.
    public bool VRModeEnabled { get; set; } = true;

    public event Action OnTrigger;

    void Update()
    {
        if (Input.GetMouseButtonDown(0) && OnTrigger != null)
        {
            OnTrigger();
        }
    }
}

public class GvrHead : MonoBehaviour
{
    public bool trackRotation = true;
    public bool trackPosition = true;
}

namespace Gvr.Internal
{
    // The state of a Daydream controller, as the SDK's controller providers fill it in.
    public class ControllerState
    {
    }
}
