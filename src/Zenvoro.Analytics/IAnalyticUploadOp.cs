/*
 * Describes an enumerable, disposable upload operation that carries an ID and the ILog it uploads.
 */
using System;
using System.Collections;
using eldalio.Operations;

namespace Zenvoro.Analytics
{
	
	public interface IAnalyticUploadOp : IEnumerator, IDisposable, ICompletionChecker, ISimpleOp
	{

		string ID {get;}
		ILog Log {get;}
		
	}
}
