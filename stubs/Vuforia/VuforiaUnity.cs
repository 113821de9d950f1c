// Part of the stand-in for the Vuforia SDK (marker tracking on the device camera): its init results,
// storage types and licence configuration. There is no Vuforia engine here, so nothing initialises.
namespace Vuforia
{
    public static class VuforiaUnity
    {
        // The values Vuforia reports when its initialisation ends.
        public enum InitError
        {
            INIT_EXTERNAL_DEVICE_NOT_DETECTED = -10,
            INIT_LICENSE_ERROR_MISSING_KEY = -9,
            INIT_LICENSE_ERROR_INVALID_KEY = -8,
            INIT_LICENSE_ERROR_NO_NETWORK_PERMANENT = -7,
            INIT_LICENSE_ERROR_NO_NETWORK_TRANSIENT = -6,
            INIT_LICENSE_ERROR_CANCELED_KEY = -5,
            INIT_DEVICE_NOT_SUPPORTED = -3,
            INIT_NO_CAMERA_ACCESS = -2,
            INIT_SUCCESS = 0
        }

        public enum StorageType
        {
            STORAGE_APP,
            STORAGE_ABSOLUTE
        }
    }

    // The app's Vuforia settings; only the licence key is read.
    public class VuforiaConfiguration
    {
        private static readonly VuforiaConfiguration instance = new VuforiaConfiguration();
        private readonly GenericVuforiaConfiguration vuforia = new GenericVuforiaConfiguration();

        public static VuforiaConfiguration Instance
        {
            get { return instance; }
        }

        public GenericVuforiaConfiguration Vuforia
        {
            get { return vuforia; }
        }

        public class GenericVuforiaConfiguration
        {
            public string LicenseKey { get; set; }
        }
    }
}
