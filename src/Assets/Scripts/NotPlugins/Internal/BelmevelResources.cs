namespace belmevel.Internal {
    /// <summary>
    /// The app's shared resources, one instance; so far the helper that makes the materials of OBJ models (LoadOp_Obj) and the photo gallery (ScreenShotBridge).
    /// </summary>
    public class BelmevelResources
    {
        private static BelmevelResources sharedInstance;

        public static BelmevelResources SharedInstance {
            get { return sharedInstance ?? (sharedInstance = new BelmevelResources()); }
        }

        public IMaterialHelper MaterialHelper { get; private set; } = new MaterialHelper();

        private IGalleryDB galleryBridge;

        // The in-app photo gallery, beside the cache databases (temporaryCachePath/data).
        public IGalleryDB GalleryBridge {
            get { return galleryBridge ?? (galleryBridge = new GalleryDB(UnityEngine.Application.temporaryCachePath + "/data")); }
        }
    }
}
