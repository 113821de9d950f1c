/*
 * Declares an operation type that adds nothing to ISimpleOp over itself.
 */
using eldalio.Operations;

namespace belmevel.Internal
{
    public interface IARPFileDLOp : ISimpleOp<IARPFileDLOp>
    {
    }
}
