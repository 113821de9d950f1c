/*
 * Builds and holds a rig of Unity cameras together with an anchor transform and a registry of
 * camera controllers keyed by type. CameraBridgeFactory.CameraForComponentConfigs takes the first
 * config of each kind and resolves a VR SDK, falling back to gyro. It then creates either the
 * SDK's cameras or a single default camera under a new parent object and puts a CameraController
 * on the first camera. Next it applies transform, camera, motion sensor, webcam and control
 * settings in a fixed order and registers the position, rotation and controls controllers.
 * BasicCameraBridge drops null cameras, returns null for indexes out of range, and on Destroy
 * unloads controllers before destroying the camera objects and the anchor.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using Zenvoro.VR;
using Zenvoro.Motion;

namespace Zenvoro.Content
{
    public class BasicCameraBridge : ICameraBridge
    {
        /// <summary>
        /// SetCameras leaves this either null or non-empty, never as an empty list.
        /// </summary>
        private List<Camera> cameras = null;
        private Transform contentAnchor = null;

        /// <summary>
        /// Keyed by the generic type argument given to SetController, not by the controller's
        /// runtime type; set back to null whenever it becomes empty.
        /// </summary>
        private Dictionary<Type, ICameraController> camControllers = null;

        public BasicCameraBridge() { }

        public Camera Cam { get { return GetCamera(0); } }

        public int CamCount { get { return (cameras == null ? 0 : cameras.Count); } }

        /// <summary>
        /// Without an explicit anchor this falls back to the first camera's transform, and it
        /// returns null when there is neither.
        /// </summary>
        public Transform Anchor {
            get {
                if (contentAnchor != null)
                {
                    return contentAnchor;
                }
                else
                {
                    Camera returnCam = GetCamera(0);
                    if (returnCam != null)
                    {
                        return returnCam.transform;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            set {
                contentAnchor = value;
            }
        }

        /// <summary>
        /// Returns null instead of throwing for a missing list or any out-of-range index, so
        /// callers must check the result.
        /// </summary>
        public Camera GetCamera(int atIndex)
        {
            if (cameras == null)
            {
                return null;
            }

            if (atIndex < 0)
            {
                return null;
            }

            if (atIndex >= cameras.Count)
            {
                return null;
            }

            return cameras[atIndex];
        }

        /// <summary>
        /// Controllers are unloaded first, while the cameras they may use still exist; the registry
        /// itself is not cleared.
        /// </summary>
        public void Destroy()
        {
            // Unload all controllers first
            if (camControllers != null)
            {
                foreach (KeyValuePair<Type, ICameraController> kvp in camControllers)
                {
                    IUnloadableCameraController unloadableController = kvp.Value as IUnloadableCameraController;
                    if (unloadableController != null)
                    {
                        unloadableController.Unload();
                    }
                }
            }

            if (cameras != null)
            {
                // Always takes index 0 until the list is empty, destroying each camera's whole
                // GameObject; null entries are simply removed. The list is left empty, so CamCount
                // becomes 0.
                for (; cameras.Count > 0; )
                {
                    Camera cam = cameras[0];
                    if (cam != null)
                    {
                        UnityEngine.Object.Destroy(cam.gameObject);
                    }

                    cameras.RemoveAt(0);
                }
            }

            // we don't know how many cameras were parented to this, but destroying contentAnchor
            // should destroy everything appropriately
            if (contentAnchor != null)
            {
                // Only an explicitly set anchor is destroyed, because the field is read here
                // rather than the Anchor property with its camera fallback; destroying it also
                // takes every child created under it.
                UnityEngine.Object.Destroy(contentAnchor.gameObject);
            }
        }

        /// <summary>
        /// The existing list is reused when there is one. Example: SetCameras(camA, null) stores
        /// [camA], while SetCameras(null, null) filters down to nothing and leaves cameras null.
        /// Unity's overloaded null check also drops destroyed cameras.
        /// </summary>
        public void SetCameras(params Camera[] toCameras)
        {
            if (toCameras == null || toCameras.Length == 0)
            {
                cameras = null;
            }
            else
            {
                if (cameras == null)
                {
                    cameras = new List<Camera>(toCameras);
                }
                else
                {
                    cameras.Clear();
                    cameras.AddRange(toCameras);
                }

                cameras.RemoveAll((Camera c) => { return (c == null); });
                if (cameras.Count == 0)
                {
                    cameras = null;
                }
            }
        }

        /// <summary>
        /// Matches the exact registration key. For example, a controller stored under
        /// ICamRotationController is not found by GetController&lt;CameraController&gt;, even
        /// though it is the same object.
        /// </summary>
        public TController GetController<TController>()
            where TController : class, ICameraController
        {
            if (camControllers != null && camControllers.Count > 0)
            {
                Type controllerType = typeof(TController);
                if (camControllers.ContainsKey(controllerType))
                {
                    return camControllers[controllerType] as TController;
                }
            }
            return null;
        }

        public void RemoveController<TController>()
            where TController : class, ICameraController
        {
            SetController<TController>(null);
        }

        /// <summary>
        /// A controller registered under the base ICameraController type is ignored without notice.
        /// Any old entry is removed first and the new one is added only if it is non-null. Example:
        /// SetController&lt;IWebCamController&gt;(null) on a registry holding only that key empties
        /// it, and the dictionary goes back to null.
        /// </summary>
        public void SetController<TController>(TController controller)
            where TController : class, ICameraController
        {
            Type controllerType = typeof(TController);
            if (controllerType == typeof(ICameraController))
            {
                return;
            }

            if (camControllers != null)
            {
                camControllers.Remove(controllerType);
            }

            if (controller != null)
            {
                if (camControllers == null)
                {
                    camControllers = new Dictionary<Type, ICameraController>();
                }

                camControllers[controllerType] = controller;
            }

            if (camControllers != null && camControllers.Count == 0)
            {
                camControllers = null;
            }
        }
    }

    public class CameraBridgeFactory
    {
        public CameraBridgeFactory() { }

        /// <summary>
        /// Throws when no configured VR SDK can be used or the VR camera cannot be created.
        /// parentTransform may be null, in which case the rig stays at the scene root.
        /// </summary>
        public static ICameraBridge CameraForComponentConfigs(
            string name, Transform parentTransform, params IComponentConfig[] configs)
        {
            // With null or empty configs every slot stays null, which yields one default camera
            // with no extra behaviours.
            int configCount = ((configs == null) ? (0) : (configs.Length));

            ITransformConfig transformConfig = null;
            ICameraConfig cameraConfig = null;
            IGyroConfig gyroConfig = null;
            ICompassConfig compassConfig = null;
            IGyroCompassConfig gyroCompassConfig = null;
            IWebCamConfig webCamConfig = null;
            ICameraControlsConfig camControlsConfig = null;
            IVRCamConfig vrCamConfig = null;
            // Each config fills the first still-empty slot whose interface it implements, in the
            // order below. A config implementing two interfaces whose first slot is already filled
            // therefore lands in the next empty one.
            for (int i = 0; i < configCount; i++)
            {
                IComponentConfig config = configs[i];
                if (config == null)
                {
                    continue;
                }

                // Find the leftmost instances of each config type.
                // Any rightmost copies will be ignored.

                if (transformConfig == null)
                {
                    if ((transformConfig = (config as ITransformConfig)) != null)
                    {
                        continue;
                    }
                }

                if (cameraConfig == null)
                {
                    if ((cameraConfig = (config as ICameraConfig)) != null)
                    {
                        continue;
                    }
                }

                if (gyroConfig == null)
                {
                    if ((gyroConfig = (config as IGyroConfig)) != null)
                    {
                        continue;
                    }
                }

                if (compassConfig == null)
                {
                    if ((compassConfig = (config as ICompassConfig)) != null)
                    {
                        continue;
                    }
                }

                if (gyroCompassConfig == null)
                {
                    if ((gyroCompassConfig = (config as IGyroCompassConfig)) != null)
                    {
                        continue;
                    }
                }

                if (webCamConfig == null)
                {
                    if ((webCamConfig = (config as IWebCamConfig)) != null)
                    {
                        continue;
                    }
                }

                if (camControlsConfig == null)
                {
                    if ((camControlsConfig = (config as ICameraControlsConfig)) != null)
                    {
                        continue;
                    }
                }

                if (vrCamConfig == null)
                {
                    if ((vrCamConfig = (config as IVRCamConfig)) != null)
                    {
                        continue;
                    }
                }
            }

            // verify/mutate some of the configs as needed (e.g. deprecated support)
            //
            // start with vrcam. if it requires gyro to be set, then check that the
            // gyroConfig hasn't already been set. if it has not, then we'll need
            // to set it to something (use defaults)
            if (vrCamConfig != null)
            {
                IVRCamConfig newVRCamConfig;
                string relSDK;
                // On success vrCamConfig is replaced by a copy narrowed to the single chosen SDK,
                // which GenerateAndAttachVRCamController later reads as SDKs[0].
                if (GenerateRelevantVRCamConfig(vrCamConfig, out newVRCamConfig, out relSDK) == false)
                {
                    throw new Exception(
                        "Unable to use any VR SDK for camera: " + vrCamConfig);
                }
                vrCamConfig = newVRCamConfig;

                // Choosing "gyro" means no VR camera is built: the VR config is cleared so the
                // default camera path runs, and a default GyroConfig is supplied if none was
                // given.
                relSDK = relSDK.ToLower();
                if (relSDK == "gyro")
                {
                    if (gyroConfig == null)
                    {
                        gyroConfig = new GyroConfig();
                    }

                    // set this to null, so we don't use vrHelper
                    vrCamConfig = null;
                }
            }

            // Reparenting through the parent setter keeps the world pose; CopyTransformVals later
            // aligns the object to parentTransform.
            var parentGO = new GameObject(name);
            parentGO.transform.parent = parentTransform;
            BasicCameraBridge ret = new BasicCameraBridge();

            if (vrCamConfig != null)
            {
                IVRCamController vrController;
                if (GenerateAndAttachVRCamController(ret, vrCamConfig, parentGO.transform, out vrController) == false)
                {
                    throw new Exception("Unable to create VR camera for config: " + vrCamConfig);
                }

                if (vrController != null)
                {
                    vrController.StereoEnabled = (vrCamConfig.StereoAsDefault ?? true);
                }
            }
            else
            {
                // The default camera's GameObject gets the same name as the parent object and
                // becomes its child, so destroying the anchor removes it.
                Camera defaultCamera = new GameObject(name).AddComponent<Camera>();
                defaultCamera.transform.parent = parentGO.transform;
                ret.SetCameras (defaultCamera);
            }

            // In the VR path index 0 is the SDK's left camera. This CameraController is later
            // registered as both the rotation and the controls controller.
            Camera firstCam = ret.GetCamera(0);
            CameraController camController = firstCam.gameObject.AddComponent<CameraController>();
            camController.RelevantCamera = firstCam;

            // Setting the anchor explicitly is what lets BasicCameraBridge.Destroy remove the
            // whole rig.
            ret.Anchor = parentGO.transform;
            // Copy the Transform to the anchor GO
            if (parentTransform != null)
            {
                // The anchor first takes parentTransform's world pose; transform config values
                // below then override position and rotation in world space.
                CopyTransformVals(parentTransform, ret.Anchor);
            }

            // Apply transform configs
            if (transformConfig != null)
            {
                if (transformConfig.Position != null)
                {
                    ret.Anchor.position = transformConfig.Position.Value;
                }
                if (transformConfig.Rotation != null)
                {
                    ret.Anchor.rotation = transformConfig.Rotation.Value;
                }
            }

            // Apply camera configs
            if (cameraConfig != null)
            {
                // Settings go to every camera in the rig, so both eyes in VR; any field left null
                // keeps the camera's current value.
                for (int i = 0; i < ret.CamCount; i++)
                {
                    Camera cam = ret.GetCamera(i);
                    if (cameraConfig.Depth != null)
                    {
                        cam.depth = cameraConfig.Depth.Value;
                    }
                    if (cameraConfig.Orthographic != null)
                    {
                        cam.orthographic = cameraConfig.Orthographic.Value;
                    }
                    if (cameraConfig.OrthographicSize != null)
                    {
                        cam.orthographicSize = cameraConfig.OrthographicSize.Value;
                    }
                    if (cameraConfig.FOV != null)
                    {
                        cam.fieldOfView = cameraConfig.FOV.Value;
                    }
                    if (cameraConfig.NearClip != null)
                    {
                        cam.nearClipPlane = cameraConfig.NearClip.Value;
                    }
                    if (cameraConfig.FarClip != null)
                    {
                        cam.farClipPlane = cameraConfig.FarClip.Value;
                    }
                    if (cameraConfig.BgColor != null)
                    {
                        cam.backgroundColor = cameraConfig.BgColor.Value;
                    }
                    // The AudioListener goes on camera 0 only, and is added unless the config
                    // explicitly sets it to false.
                    if (i == 0)
                    {
                        // do once for left camera
                        if ((cameraConfig.AudioListener == null) || (cameraConfig.AudioListener.Value))
                        {
                            cam.gameObject.AddComponent<AudioListener>();
                        }
                    }
                }
            }

            // Apply gyro/compass configs
            if (compassConfig != null || gyroConfig != null || gyroCompassConfig != null)
            {
                // motionGO is aligned to the anchor and parented under it. The sensor behaviours
                // below are added to it, and the camera controller reads its world rotation
                // through the gyro callback. That callback yields null once motionGO is destroyed.
                GameObject motionGO = new GameObject("Motion");

                GyroCompassBehaviour gyroCompassBehaviour = null;
                GyroBehaviour gyroBehaviour = null;
                CompassBehaviour compassBehaviour = null;

                // A gyro-compass config alone turns on both flags, which adds gyro, compass and
                // GyroCompassBehaviour components, all with default settings.
                bool enableGyro = (gyroConfig != null || gyroCompassConfig != null);

                bool enableCompass = (compassConfig != null || gyroCompassConfig != null);

                CopyTransformVals(ret.Anchor, motionGO.transform);
                motionGO.transform.parent = ret.Anchor;

                camController.SetGyro(() => {
                        return (motionGO != null) ? motionGO.transform.rotation : new Quaternion?();
                });

                if (enableGyro || enableCompass)
                {
                    camController.SetControlMode(CameraControlMode.Gyro);
                }

                if (enableGyro)
                {
                    // Only config values that are set override the behaviour's own defaults.
                    gyroBehaviour = motionGO.AddComponent<SharedGyroBehaviour>();
                    if (gyroConfig != null)
                    {
                        if (gyroConfig.WorldRotation != null)
                        {
                            gyroBehaviour.ApplyToWorldRotation = gyroConfig.WorldRotation.Value;
                        }
                        if (gyroConfig.BearingOnly != null)
                        {
                            gyroBehaviour.HorizontalOnly = gyroConfig.BearingOnly.Value;
                        }
                        if (gyroConfig.Rate != null)
                        {
                            gyroBehaviour.Rate = gyroConfig.Rate.Value;
                        }
                        if (gyroConfig.RateIsDegrees != null)
                        {
                            gyroBehaviour.RateIsDegrees = gyroConfig.RateIsDegrees.Value;
                        }
                        if (gyroConfig.RespectInitialRotation != null)
                        {
                            gyroBehaviour.CalculateOffsetAtStart = gyroConfig.RespectInitialRotation.Value;
                        }
                    }
                }

                if (enableCompass)
                {
                    // As with the gyro, only compass config values that are set are applied.
                    compassBehaviour = motionGO.AddComponent<CompassBehaviour>();
                    if (compassConfig != null)
                    {
                        if (compassConfig.RotationAxis != null)
                        {
                            compassBehaviour.RotationAxis = compassConfig.RotationAxis.Value;
                        }
                        if (compassConfig.UseTrueHeading != null)
                        {
                            compassBehaviour.UseTrueIfAvailable = compassConfig.UseTrueHeading.Value;
                        }
                        if (compassConfig.UseMagneticHeading != null)
                        {
                            compassBehaviour.UseMagnetic = compassConfig.UseMagneticHeading.Value;
                        }
                        if (compassConfig.UseGravityVector != null)
                        {
                            compassBehaviour.UseGravityVector = compassConfig.UseGravityVector.Value;
                        }
                        if (compassConfig.UpdateStep != null)
                        {
                            compassBehaviour.UpdateStep = compassConfig.UpdateStep.Value;
                        }
                        if (compassConfig.Rate != null)
                        {
                            compassBehaviour.RotationRate = compassConfig.Rate.Value;
                        }
                        if (compassConfig.OffsetJumpAngle != null)
                        {
                            compassBehaviour.JumpThreshold = compassConfig.OffsetJumpAngle.Value;
                        }
                    }
                }

                if (enableCompass)
                {
                    if (enableGyro)
                    {
                        // Added only when both the gyro and the compass are enabled. The fixed
                        // values below are defaults that a gyro-compass config may override one
                        // field at a time.
                        gyroCompassBehaviour = motionGO.AddComponent<GyroCompassBehaviour>();

                        // defaults
                        gyroCompassBehaviour.WaitForIdle = true;
                        gyroCompassBehaviour.CalculateOffsetDuration = 2.0f;
                        gyroCompassBehaviour.OffsetRate = 15.0f;
                        gyroCompassBehaviour.OffsetJumpAngle = 0.0f;
                        gyroCompassBehaviour.IdleAngleThreshold = 15.0f;
                        if (gyroCompassConfig != null)
                        {
                            if (gyroCompassConfig.WaitForIdle != null)
                            {
                                gyroCompassBehaviour.WaitForIdle = gyroCompassConfig.WaitForIdle.Value;
                            }
                            if (gyroCompassConfig.CalculateOffsetDuration != null)
                            {
                                gyroCompassBehaviour.CalculateOffsetDuration = gyroCompassConfig.CalculateOffsetDuration.Value;
                            }
                            if (gyroCompassConfig.OffsetRate != null)
                            {
                                gyroCompassBehaviour.OffsetRate = gyroCompassConfig.OffsetRate.Value;
                            }
                            if (gyroCompassConfig.OffsetJumpAngle != null)
                            {
                                gyroCompassBehaviour.OffsetJumpAngle = gyroCompassConfig.OffsetJumpAngle.Value;
                            }
                            if (gyroCompassConfig.IdleAngleThreshold != null)
                            {
                                gyroCompassBehaviour.IdleAngleThreshold = gyroCompassConfig.IdleAngleThreshold.Value;
                            }
                        }
                    }
                }
            }

            // Apply webCam configs
            if (webCamConfig != null)
            {
                // The webcam depth is the smallest (int)depth - 1 over all cameras, so it sits
                // below every camera. Example: depths 0 and 1 give -1 and 0, so -1 is used. This
                // runs after the camera config, so a configured depth is already reflected.
                int? depthToUse = null;
                for (int i = 0; i < ret.CamCount; i++)
                {
                    Camera cam = ret.GetCamera(i);
                    // Clearing only depth lets the webcam image drawn beneath show through these
                    // cameras.
                    cam.clearFlags = CameraClearFlags.Depth;

                    int thisDepth = (int)cam.depth - 1;
                    if (depthToUse.HasValue == false || depthToUse.Value > thisDepth)
                    {
                        depthToUse = thisDepth;
                    }
                }

                GameObject webCamGO = new GameObject("WebCam");
                webCamGO.transform.parent = ret.Anchor;

                // A missing AutoEnable means enabled.
                bool givenIsEnabled = webCamConfig.AutoEnable ?? true;

                // go inactive so we can make sure the component is configured as expected
                webCamGO.SetActive(false);

                belmevel.Internal.WebCamRenderer webCamRenderer = belmevel.Internal.WebCamRenderer.Create(
                    webCamGO, depthToUse);

                webCamRenderer.enabled = givenIsEnabled;

                webCamGO.SetActive(true);

                // The flip settings are applied after the object is active and only when they are
                // set.
                if (webCamConfig.FlipX != null)
                {
                    webCamRenderer.FlipX = webCamConfig.FlipX.Value;
                }
                if (webCamConfig.FlipY != null)
                {
                    webCamRenderer.FlipY = webCamConfig.FlipY.Value;
                }

                // Registered under IWebCamController, which is the key callers must use to
                // retrieve it.
                ret.SetController<IWebCamController>(new WebCamController(webCamRenderer));
            }

            // Apply camera controls configs
            if (camControlsConfig != null)
            {
                // This overrides the Gyro mode chosen by the motion setup; the VR head-tracking
                // step below can still override it again.
                if (camControlsConfig.DefaultControlMode != null)
                {
                    camController.SetControlMode(camControlsConfig.DefaultControlMode.Value);
                }

                if (camControlsConfig.ManualRotationPanRateX != null)
                {
                    camController.InputCfg_PanRateX = camControlsConfig.ManualRotationPanRateX.Value;
                }
                if (camControlsConfig.ManualRotationPanRateY != null)
                {
                    camController.InputCfg_PanRateY = camControlsConfig.ManualRotationPanRateY.Value;
                }

                if (camControlsConfig.ManualRotationMinYAngle != null)
                {
                    camController.InputCfg_MinYAngle = camControlsConfig.ManualRotationMinYAngle.Value;
                }
                if (camControlsConfig.ManualRotationMaxYAngle != null)
                {
                    camController.InputCfg_MaxYAngle = camControlsConfig.ManualRotationMaxYAngle.Value;
                }

                if (camControlsConfig.ManualRotationInertiaRate != null)
                {
                    camController.InputCfg_InertiaRate = camControlsConfig.ManualRotationInertiaRate.Value;
                }
            }

            // This runs after the controls config on purpose: in stereo, head tracking wins and
            // sets the control mode to None.
            if (vrCamConfig != null)
            {
                IVRCamController vrCamController = ret.GetController<IVRCamController>();
                if (vrCamController != null)
                {
                    // only if actually in VR mode, disable keyboard/mouse based rotation
                    vrCamController.HeadTrackingEnabled = vrCamController.StereoEnabled;
                    // Head tracking is turned on only when stereo is on, which is the condition
                    // for disabling manual rotation.
                    if (vrCamController.HeadTrackingEnabled)
                    {
                        camController.SetControlMode(CameraControlMode.None);
                    }
                }
            }

            CamPositionController positionController = new CamPositionController();
            // The callback reads ret.Anchor each time it is called, so later anchor changes are
            // picked up.
            positionController.SetAnchorSearchCallBack (() => {
                return ret.Anchor;
            });
            ret.SetController<ICamPositionController>(positionController);

            // The same CameraController is stored under two keys, so both
            // GetController<ICamRotationController> and GetController<ICameraControlsController>
            // return it.
            ret.SetController<ICamRotationController>(camController);
            ret.SetController<ICameraControlsController>(camController);

            return ret;
        }

        /// <summary>
        /// "Copies" the transform values by setting the 'toB' parent to 'fromA' and
        /// setting the local values to zero/one. Changed back 'toB.parent' after.
        /// </summary>
        /// <param name="fromA">The Transform containing the values.</param>
        /// <param name="toB">The Transform being given the values.</param>
        private static void CopyTransformVals(Transform fromA, Transform toB)
        {
            if (fromA == null || toB == null)
            {
                return;
            }

            // Unity's parent setter keeps the world pose. After the parent is restored, toB
            // therefore keeps fromA's world position and rotation, and its scale as far as the
            // hierarchy allows.
            Transform saveParentT = toB.parent;
            toB.parent = fromA;

            toB.localPosition = Vector3.zero;
            toB.localRotation = Quaternion.identity;
            toB.localScale = Vector3.one;

            toB.parent = saveParentT;
        }

        /// <summary>
        /// With no SDKs listed it tries the helper's default SDK and then "gyro". It picks the
        /// first SDK the helper reports as available, or the literal "gyro" (case-sensitive).
        /// Example: ["A", "gyro"] with A unavailable picks "gyro". A list with neither returns
        /// false, and the caller then throws.
        /// </summary>
        private static bool GenerateRelevantVRCamConfig(IVRCamConfig vrCamConfig,
            out IVRCamConfig newVRCamConfig, out string relSDK)
        {
            newVRCamConfig = null;
            relSDK = null;

            if (vrCamConfig == null)
            {
                return false;
            }

            string[] sdks = vrCamConfig.SDKs;
            if (sdks == null || sdks.Length == 0)
            {
                string defaultSDK = VRHelper.SharedInstance.DefaultSDK;
                if (string.IsNullOrEmpty(defaultSDK) == false)
                {
                    sdks = new string[] { defaultSDK, "gyro" };
                }
                else
                {
                    sdks = new string[] { "gyro" };
                }
            }

            for (int i = 0; i < ((sdks != null) ? (sdks.Length) : (0)); i++)
            {
                string gSDK = sdks[i];
                if (VRHelper.SharedInstance.SDKIsAvailable(gSDK))
                {
                    relSDK = gSDK;
                    break;
                }

                if (gSDK == "gyro")
                {
                    relSDK = gSDK;
                    break;
                }
            }

            if (string.IsNullOrEmpty(relSDK) == false)
            {
                // The result is a new VRCamConfig built from the given one, with its SDK list
                // replaced by the chosen entry alone.
                VRCamConfig newVRCamCfg = new VRCamConfig(vrCamConfig);
                newVRCamCfg.SDKs = new string[] {relSDK};
                newVRCamConfig = newVRCamCfg;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates the SDK object for SDKs[0], collects its cameras with the left camera first, and
        /// stores them on the bridge. It then creates the VR controller and registers it under
        /// IVRCamController. If controller creation fails, the cameras have already been set on the
        /// bridge.
        /// </summary>
        private static bool GenerateAndAttachVRCamController(
            BasicCameraBridge toBridge,
            IVRCamConfig vrCamConfig, Transform parentTransform, out IVRCamController vrController)
        {
            vrController = null;

            if (toBridge == null)
            {
                return false;
            }
            if (vrCamConfig == null)
            {
                return false;
            }

            // note, this should return a valid camera or null, but not throw an exception
            // (this path should have already verified we're using a valid SDK/configuration)
            GameObject sdkGameObject;
            Camera leftCam;
            if (VRHelper.SharedInstance.CreateSDKGameObject(vrCamConfig.SDKs[0],
                out sdkGameObject, out leftCam, parentTransform) == false || sdkGameObject == null)
            {
                return false;
            }

            List<Camera> vrCams = new List<Camera>();
            // Collects the active cameras on sdkGameObject and its children.
            sdkGameObject.GetComponentsInChildren<Camera>(vrCams);
            if (vrCams.Count > 0)
            {
                // Moves leftCam to the front by swapping. Example: [R, L] becomes [L, R].
                if (vrCams[0] != leftCam)
                {
                    for (int i = 1; i < vrCams.Count; i++)
                    {
                        if (vrCams[i] == leftCam)
                        {
                            vrCams[i] = vrCams[0];
                            vrCams[0] = leftCam;
                            break;
                        }
                    }
                }
            }
            // If leftCam was not found among the children, it is inserted at the front. Example:
            // [R] becomes [L, R]. SetCameras drops it again if it is null.
            if (vrCams.Count == 0 || vrCams[0] != leftCam)
            {
                vrCams.Insert(0, leftCam);
            }
            toBridge.SetCameras(vrCams.ToArray());

            vrController = VRCamControllerUtility.SharedInstance.CreateVRCamController(
                vrCamConfig.SDKs[0], sdkGameObject, leftCam);

            if (vrController == null)
            {
                return false;
            }

            toBridge.SetController<IVRCamController>(vrController);
            return true;
        }
    }
}
