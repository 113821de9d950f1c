/*
 * Declares a generic download operation that exposes its source URL and the downloaded object of
 * type T.
 */
using System;
using System.Collections;
using eldalio.Operations;

namespace Zenvoro.Content
{
	
	public interface IContentDownloadOp<T> : IEnumerator, IDisposable, ISimpleOp<IContentDownloadOp<T>>, ICompletionChecker, ISimpleOp
	{
		T DownloadedObject {get;}
		string Url {get;}
	}
}
