/*
 * Defines operations that can be polled: a completion checker with a done flag, progress and
 * error, and an op that is also an enumerator, so a Unity coroutine can yield it, and disposable.
 */
using System;
using System.Collections;

namespace eldalio.Operations
{
  public interface ICompletionChecker {

    bool IsDone { get; }

    float Progress { get; }

    string Error { get; }

    Exception Exception { get; }
  }

	public delegate void ICompletionCheckerDelegate<T>(T completedOp);

  public interface ISimpleOp : IEnumerator, IDisposable, ICompletionChecker {
  }

  public interface ISimpleOp<T> : IEnumerator, IDisposable, ICompletionChecker, ISimpleOp {
  	event ICompletionCheckerDelegate<T> OperationFinishedEvent;
  }
}
