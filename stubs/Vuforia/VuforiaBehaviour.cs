// Part of the stand-in for the Vuforia SDK: the AR camera behaviour that runs Vuforia's initialisation,
// with the manager, camera device and sleep utilities around it. Its licence check always refuses:
// the stand-in cannot verify a key with Vuforia's licence service, so initialisation never succeeds and
// ends in a licence error (a missing key when none was set, an invalid key otherwise).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
    public class VuforiaBehaviour : MonoBehaviour
    {
        private readonly List<IVideoBackgroundEventHandler> videoBgEventHandlers = new List<IVideoBackgroundEventHandler>();
        private Action<VuforiaUnity.InitError> initErrorCallbacks;
        private Action startedCallbacks;

        public VuforiaRenderer.VideoBackgroundReflection VideoBackGroundMirrored
        {
            get { return VuforiaRenderer.VideoBackgroundReflection.DEFAULT; }
        }

        public void RegisterVuforiaInitErrorCallback(Action<VuforiaUnity.InitError> callback)
        {
            initErrorCallbacks += callback;
        }

        public void UnregisterVuforiaInitErrorCallback(Action<VuforiaUnity.InitError> callback)
        {
            initErrorCallbacks -= callback;
        }

        // Called once Vuforia has initialised and started its camera (never, in the stand-in).
        public void RegisterVuforiaStartedCallback(Action callback)
        {
            startedCallbacks += callback;
        }

        public void UnregisterVuforiaStartedCallback(Action callback)
        {
            startedCallbacks -= callback;
        }

        public void RegisterVideoBgEventHandler(IVideoBackgroundEventHandler handler)
        {
            if (!videoBgEventHandlers.Contains(handler))
            {
                videoBgEventHandlers.Add(handler);
            }
        }

        public bool UnregisterVideoBgEventHandler(IVideoBackgroundEventHandler handler)
        {
            return videoBgEventHandlers.Remove(handler);
        }

        // Vuforia initialises when its behaviour starts; here the licence check refuses.
        void Start()
        {
            string key = VuforiaConfiguration.Instance.Vuforia.LicenseKey;
            VuforiaUnity.InitError result = string.IsNullOrEmpty(key)
                ? VuforiaUnity.InitError.INIT_LICENSE_ERROR_MISSING_KEY
                : VuforiaUnity.InitError.INIT_LICENSE_ERROR_INVALID_KEY;
            Debug.LogWarning("Vuforia: initialisation failed: " + result);
            if (initErrorCallbacks != null)
            {
                initErrorCallbacks(result);
            }
        }
    }

    public class VuforiaManager
    {
        private static readonly VuforiaManager instance = new VuforiaManager();

        public static VuforiaManager Instance
        {
            get { return instance; }
        }

        // The transform of the AR camera, if there is one.
        public Transform ARCameraTransform
        {
            get
            {
                VuforiaBehaviour behaviour = UnityEngine.Object.FindObjectOfType<VuforiaBehaviour>();
                return behaviour == null ? null : behaviour.transform;
            }
        }
    }

    public class CameraDevice
    {
        private static readonly CameraDevice instance = new CameraDevice();

        public enum FocusMode
        {
            FOCUS_MODE_NORMAL,
            FOCUS_MODE_TRIGGERAUTO
        }

        public static CameraDevice Instance
        {
            get { return instance; }
        }

        // No camera is running, so no focus mode can be set.
        public bool SetFocusMode(FocusMode mode)
        {
            return false;
        }
    }

    public static class VuforiaRuntimeUtilities
    {
        // Vuforia keeps the screen awake while it runs; the stand-in has no screen to keep awake.
        public static void DisableSleepMode()
        {
        }

        public static void ResetSleepMode()
        {
        }
    }
}
