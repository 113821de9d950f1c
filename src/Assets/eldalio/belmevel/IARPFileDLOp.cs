using eldalio.Operations;

namespace belmevel.Internal
{
    public interface IARPFileDLOp : ISimpleOp<IARPFileDLOp>
    {
        string FileID
            { get; }
        IARPFileDB FileBridge
            { get; }
        IARPFileCacheInfo CacheInfo
            { get; }
        bool Skipped
            { get; }
        bool Updated
            { get; }
    }
}
