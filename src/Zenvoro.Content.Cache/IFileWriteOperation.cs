/*
 * An operation that writes one file, can be polled and disposed, and exposes its path.
 */
using eldalio.Operations;
using System.Collections;
using System;

namespace Zenvoro.Content.Cache {
	public interface IFileWriteOperation : ISimpleOp<IFileWriteOperation>, ICompletionChecker, ISimpleOp, IDisposable, IEnumerator {
		string FilePath { get; }
	}
}
