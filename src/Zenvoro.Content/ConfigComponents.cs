using UnityEngine;

namespace Zenvoro.Content
{
    /// <summary>
    /// Set on an object of an asset bundle: LoadOp_AssetBundle replaces it by a LookAtTransformBehaviour
    /// turning the object towards the transform of that name (or "customsearch_MainCamera").
    /// </summary>
    public class LookAtConfigComponent : MonoBehaviour
    {
        /// <summary>
        /// Public fields, so Unity serializes them with the object in the asset bundle.
        /// </summary>
        public string DestTransformName;
        public bool IgnoreY;
        public float Rate;
        public bool RateIsDegrees;
    }

    /// <summary>
    /// Set on an object of an asset bundle: LoadOp_AssetBundle replaces it by a SharedGyroBehaviour turning the object with the gyro.
    /// </summary>
    public class GyroConfigComponent : MonoBehaviour
    {
        /// <summary>
        /// Same options as GyroConfig, stored as serialized fields.
        /// </summary>
        public bool BearingOnly;
        public bool WorldRotation;
        public float Rate;
        public bool RateIsDegrees;
        public bool RespectInitialRotation;
    }
}
