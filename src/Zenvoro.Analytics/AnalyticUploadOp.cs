using eldalio.Operations;

namespace Zenvoro.Analytics {
    //an upload of one log: subclasses give the log and set curOp to the upload logic
    public abstract class AnalyticUploadOp : SimpleOperation<IAnalyticUploadOp>, IAnalyticUploadOp {
        /// <summary>
        /// Null while Log is null. The behaviour tracks its in-flight logs by this ID.
        /// </summary>
        public string ID {
            get { return Log != null ? Log.ID : null; }
        }

        public abstract ILog Log {get;}
    }
}
