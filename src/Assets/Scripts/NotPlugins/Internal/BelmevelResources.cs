namespace belmevel.Internal {
    /// <summary>
    /// The app's shared resources, one instance; so far the helper that makes the materials of OBJ models (LoadOp_Obj)
    /// and the cache databases (ARPAppHelper.HasUnpackedChannel).
    /// </summary>
    public class BelmevelResources
    {
        private static BelmevelResources sharedInstance;

        public static BelmevelResources SharedInstance {
            get { return sharedInstance ?? (sharedInstance = new BelmevelResources()); }
        }

        public IMaterialHelper MaterialHelper { get; private set; } = new MaterialHelper();

        public ISyncUtil SyncUtil { get; private set; } = new SyncUtil();
    }
}
