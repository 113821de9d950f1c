namespace belmevel.Internal {
    /// <summary>
    /// The app's shared resources, one instance; so far the helper that makes the materials of OBJ models (LoadOp_Obj),
    /// the cache databases (ARPAppHelper.HasUnpackedChannel), the photo gallery (ScreenShotBridge) and the splash.
    /// </summary>
    public class BelmevelResources
    {
        private static BelmevelResources sharedInstance;

        public static BelmevelResources SharedInstance {
            get { return sharedInstance ?? (sharedInstance = new BelmevelResources()); }
        }

        public IMaterialHelper MaterialHelper { get; private set; } = new MaterialHelper();

        public ISyncUtil SyncUtil { get; private set; } = new SyncUtil();

        // The in-app photo gallery, beside the cache databases (temporaryCachePath/data).
        public IGalleryDB GalleryBridge { get; private set; } = new GalleryDB(UnityEngine.Application.temporaryCachePath + "/data");

        // The build's splash image for this device (none in the editor).
        public UnityEngine.Texture2D GenerateSplashTex() {
            return Brilarex.Utils.SplashHelper.GenerateSplashTex();
        }
    }
}
