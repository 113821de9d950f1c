/*
 * Plain settings holders for scene components: transform, camera, camera controls, gyro, gyro
 * compass, compass, web cam, marker, plane mesh and VR camera. Almost every value is nullable, so
 * a value that was never given stays null and can be told apart from a given zero or false. The
 * classes hold no logic of their own. MarkerConfig is the one that keeps its pivot behind setter
 * methods, and VRCamConfig is the one that can be built from another config.
 */
using System;
using UnityEngine;

namespace Zenvoro.Content {
    public class TransformConfig : ITransformConfig {
        public Vector3? Position { get; set; }
        public Quaternion? Rotation { get; set; }
        public Vector3? Scale { get; set; }
    }

    public class CameraConfig : ICameraConfig {
        public float? Depth { get; set; }
        public bool? Orthographic { get; set; }
        public float? OrthographicSize { get; set; }
        public float? FOV { get; set; }
        public float? NearClip { get; set; }
        public float? FarClip { get; set; }
        public Color? BgColor { get; set; }
        public bool? AudioListener { get; set; }
    }

    public class CameraControlsConfig : ICameraControlsConfig {
        public CameraControlMode? DefaultControlMode { get; set; }
        public float? ManualRotationPanRateX { get; set; }
        public float? ManualRotationPanRateY { get; set; }
        public float? ManualRotationMinYAngle { get; set; }
        public float? ManualRotationMaxYAngle { get; set; }
        public float? ManualRotationInertiaRate { get; set; }
    }

    public class GyroConfig : IGyroConfig {
        public bool? WorldRotation { get; set; }
        public bool? BearingOnly { get; set; }
        public float? Rate { get; set; }
        public bool? RateIsDegrees { get; set; }
        public bool? RespectInitialRotation { get; set; }
    }

    public class GyroCompassConfig : IGyroCompassConfig {
        public bool? WaitForIdle { get; set; }
        public float? CalculateOffsetDuration { get; set; }
        public float? OffsetRate { get; set; }
        public float? OffsetJumpAngle { get; set; }
        public float? IdleAngleThreshold { get; set; }
    }

    public class CompassConfig : ICompassConfig {
        public Vector3? RotationAxis { get; set; }
        public bool? UseTrueHeading { get; set; }
        public bool? UseMagneticHeading { get; set; }
        public bool? UseGravityVector { get; set; }
        public float? UpdateStep { get; set; }
        public float? Rate { get; set; }
        public float? OffsetJumpAngle { get; set; }
    }

    public class WebCamConfig : IWebCamConfig {
        public bool? AutoEnable { get; set; }
        public bool? FlipX { get; set; }
        public bool? FlipY { get; set; }
    }

    public class MarkerConfig : IMarkerConfig {
        public string MarkerName { get; set; }
        public string DisplayName { get; set; }
        public string RelevantARPName { get; set; }
        /// <summary>
        /// Zero vector until SetPivotPoint is called. Outside code can change it only through that
        /// method, as the setter is private.
        /// </summary>
        public Vector3 RelativePivotPoint { get; private set; }
        /// <summary>
        /// Starts at the identity rotation because a default Quaternion is all zeros, which is not
        /// a valid rotation; SetPivotRotation replaces it.
        /// </summary>
        public Quaternion Rotation { get; private set; } = Quaternion.identity;
        public bool CanBeReplacedByOtherModule { get; set; }
        public bool DeactivateOnTrackingLost { get; set; }

        public void SetPivotPoint(Vector3 point) {
            this.RelativePivotPoint = point;
        }
        public void SetPivotRotation(Quaternion rotation) {
            this.Rotation = rotation;
        }
    }

    public class PlaneMeshConfig : IPlaneMeshConfig {
        public string Name { get; set; }
        public int? Rows { get; set; }
        public int? Cols { get; set; }
        public float? AspectRatio { get; set; }
        public float? Width { get; set; }
        public float? Height { get; set; }
        public Vector2? Pivot { get; set; }
        public bool? HasCollider { get; set; }
        /// <summary>
        /// Nested configs, so each plane can carry its own transform and material settings.
        /// </summary>
        public ITransformConfig TransformConfig { get; set; }
        public IMaterialConfig MaterialConfig { get; set; }
    }

    public class VRCamConfig : IVRCamConfig {
        public VRCamConfig() {}
        /// <summary>
        /// Copies the two values from another config. SDKs is an array, so both configs then share
        /// the same array, and a change to its elements shows in each.
        /// </summary>
        public VRCamConfig(IVRCamConfig toCopy) {
            this.StereoAsDefault = toCopy.StereoAsDefault;
            this.SDKs = toCopy.SDKs;
        }

        public bool? StereoAsDefault { get; set; }
        public string[] SDKs { get; set; }
    }
}
