using System.Collections;
using eldalio.Operations;

namespace Zenvoro.Content
{
	public interface IContentUnloadOp : IEnumerator, ICompletionChecker
	{
	}
}
