/*
 * An operation that runs tests and counts those performed, passed and failed.
 */
using eldalio.Operations;

namespace eldalio.Tests {
	public interface IQnDTestOp : ISimpleOp<IQnDTestOp> {
	  int TestsPerformed { get; }

	  int TestsPassed { get; }

	  int TestsFailed { get; }
	}
}
