/*
 * Runs an IEnumerator one step per MoveNext. When the enumerator ends or throws, the operation
 * finishes: IsDone becomes true and OperationFinishedEvent fires once with this cast to T. A
 * thrown exception is stored in Exception rather than rethrown, and Error exposes its message.
 */
using System;
using System.Collections;

namespace eldalio.Operations
{
  /// <summary>
  /// An operation stepped by MoveNext: each step runs one step of curOp, until it ends or throws.
  /// </summary>
  public class SimpleOperation<T> : ISimpleOp<T> where T : class {
    protected IEnumerator curOp;
    protected float curProgress;

    private bool disposedOp;

    public SimpleOperation() {
    }

    public event ICompletionCheckerDelegate<T> OperationFinishedEvent;

    public bool IsDone { get; private set; }

    public float Progress {
      get { return curProgress; }
    }

    public string Error {
      get { return Exception != null ? Exception.Message : null; }
    }

    public Exception Exception { get; private set; }

    public object Current {
      get { return curOp != null ? curOp.Current : null; }
    }

    public bool MoveNext() {
      if (IsDone || disposedOp) {
        return false;
      }

      bool stepped = false;
      try {
        // With no enumerator, the first call finishes the operation at once.
        stepped = curOp != null && curOp.MoveNext();
      } catch (Exception ex) {
        Exception = ex;
      }

      if (!stepped) {
        Finish();
      }
      return stepped;
    }

    public void Reset() {
      throw new NotSupportedException("A SimpleOperation can't be reset.");
    }

    public void Dispose() {
      Dispose(true);
      curOp = null;
      disposedOp = true;
    }

    protected virtual void Dispose(bool disposing) {
    }

    private void Finish() {
      IsDone = true;
      if (OperationFinishedEvent != null) {
        // Handlers receive null when this object is not a T.
        OperationFinishedEvent(this as T);
      }
    }
  }

  /// <summary>
  /// An operation over any enumerator.
  /// </summary>
  public class SimpleOperation : SimpleOperation<SimpleOperation> {
    public SimpleOperation(IEnumerator op) {
      curOp = op;
    }
  }
}
