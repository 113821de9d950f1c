/*
 * Declares an internal enumerable, disposable install operation that exposes its install
 * directory. It also declares a completion callback that takes the directory, a skipped flag and
 * an error.
 */
using System;
using System.Collections;
using eldalio.Operations;

namespace Zenvoro.Content
{
	
	public delegate void CoherentInstallCompleteDelegate(string installDir, bool skipped, string error);
	
	internal interface ICoherentInstallOp : IEnumerator, IDisposable, ISimpleOp<ICoherentInstallOp>, ICompletionChecker, ISimpleOp
	{
		string InstallDir {get;}
	}
}
