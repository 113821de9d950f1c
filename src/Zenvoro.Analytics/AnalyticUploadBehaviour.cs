/*
 * Writes each analytic log to disk at once and uploads it later from Update. Log appends a JSON
 * line to the queue file, first rolling a full file into the next numbered one. Update steps the
 * running upload operations, removes a log from its file after a success, and then starts new
 * operations from the oldest files. uploadingLogFiles is shared by these steps, so a log in flight
 * is not offered again. A failed log stays on disk and is picked up by a later start.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Zenvoro.Analytics {
    //a named logger: logs are queued in {temporaryCachePath}/a/{name}/log.log, one JSON line each;
    //log.log is moved to log{N}.log once it holds MaxLoggerLogCount logs;
    //while uploading is enabled the logs go oldest first, at most ConcurrentUploadCap at once, and a failed one is tried again
    public class AnalyticUploadBehaviour : MonoBehaviour, IAnalyticBridge {
        private const string LOG_FILE_NAME = "log.log";

        //the logs being uploaded, by ID, with the queue file they are in
        private readonly Dictionary<string, string> uploadingLogFiles = new Dictionary<string, string>();
        private readonly List<IAnalyticUploadOp> uploadOps = new List<IAnalyticUploadOp>();


        public event AnalyticBridgeLogDelegate LoggedEvent;

        public event AnalyticBridgeLogUploadDelegate LogUploadStartedEvent;

        public event AnalyticBridgeLogUploadDelegate LogUploadedEvent;

        public event AnalyticBridgeLogUploadFailedDelegate LogUploadFailedEvent;


        public UploadOpFactoryDelegate UploadOpFactoryFunc {get;set;}

        public string Identifier {
            // The folder follows the GameObject's name, so two loggers on objects with the same
            // name share one folder.
            get { return gameObject.name; }
        }

        public string RootDirectory {
            get { return string.Format("{0}/a/{1}", Application.temporaryCachePath, Identifier); }
        }

        public bool IsUploading {
            get { return uploadOps.Count > 0; }
        }

        public bool UploadingEnabled {get; set;}
        public int ConcurrentUploadCap {get; set;} = 1;
        public int MaxLoggerLogCount {get; set;} = 20;


        public void Log(ILog log) {
            Directory.CreateDirectory(RootDirectory);

            string logFilePath = GetLogFilePath();
            // The whole queue file is parsed on every Log just to count it. With a cap of 20, the
            // 21st call moves the 20 logs into the next numbered file, for example log1.log when
            // none exist or log4.log after log3.log, and then starts a fresh log.log.
            if (ReadLogs(logFilePath).Count >= MaxLoggerLogCount) {
                File.Move(logFilePath, GetUploadFilePath(GetUploadFileIndices().LastOrDefault() + 1));
            }
            File.AppendAllText(logFilePath, JsonSerializer.Serialize<ILog>(log) + "\n");

            if (LoggedEvent != null) {
                LoggedEvent(this, log);
            }
        }


        void Update() {
            // Walks a copy because finished operations are removed from uploadOps inside the loop.
            foreach (IAnalyticUploadOp op in uploadOps.ToArray()) {
                // True means the operation is still running; each operation advances one step per
                // frame.
                if (op.MoveNext()) {
                    continue;
                }

                uploadOps.Remove(op);
                string uploadFilePath = uploadingLogFiles[op.ID];
                uploadingLogFiles.Remove(op.ID);

                // A failed log stays in its file, and its ID has just left uploadingLogFiles, so
                // the start loop below can offer it again in this same Update.
                if (!string.IsNullOrEmpty(op.Error)) {
                    if (LogUploadFailedEvent != null) {
                        LogUploadFailedEvent(this, op.Log, op.Error);
                    }
                } else {
                    RemoveLog(uploadFilePath, op.ID);
                    if (LogUploadedEvent != null) {
                        LogUploadedEvent(this, op.Log);
                    }
                }
            }

            // Fills free slots up to ConcurrentUploadCap, and stops when no log is left or when
            // the factory declines by returning null.
            while (UploadingEnabled && UploadOpFactoryFunc != null && uploadOps.Count < ConcurrentUploadCap) {
                string uploadFilePath;
                ILog log = NextLogToUpload(out uploadFilePath);
                if (log == null) {
                    break;
                }

                IAnalyticUploadOp op = UploadOpFactoryFunc(log);
                if (op == null) {
                    break;
                }
                uploadOps.Add(op);
                // Keyed by the log's ID, while completion looks it up by op.ID, so the operation
                // the factory makes must report the same ID.
                uploadingLogFiles[log.ID] = uploadFilePath;

                if (LogUploadStartedEvent != null) {
                    LogUploadStartedEvent(this, log);
                }
            }
        }


        //the oldest log not being uploaded; when the upload files are used up, log.log becomes the next one
        private ILog NextLogToUpload(out string uploadFilePath) {
            // Numbered files are searched in ascending index order, and each one is reparsed on
            // every call.
            foreach (int index in GetUploadFileIndices()) {
                uploadFilePath = GetUploadFilePath(index);
                foreach (ILog log in ReadLogs(uploadFilePath)) {
                    if (!uploadingLogFiles.ContainsKey(log.ID)) {
                        return log;
                    }
                }
            }

            uploadFilePath = null;
            string logFilePath = GetLogFilePath();
            if (!File.Exists(logFilePath)) {
                return null;
            }
            // With no numbered file left to offer, log.log is rolled into the next index and the
            // search runs again. The recursion ends because log.log no longer exists.
            File.Move(logFilePath, GetUploadFilePath(GetUploadFileIndices().LastOrDefault() + 1));
            return NextLogToUpload(out uploadFilePath);
        }

        //removes an uploaded log from its file, and the file once it is used up
        private void RemoveLog(string uploadFilePath, string id) {
            List<ILog> logs = ReadLogs(uploadFilePath);
            // Matches by ID, so every line carrying that ID is removed.
            logs.RemoveAll((log) => log.ID == id);

            // An emptied file is deleted so GetUploadFileIndices stops listing it.
            if (logs.Count == 0) {
                File.Delete(uploadFilePath);
            } else {
                File.WriteAllLines(uploadFilePath, logs.Select((log) => JsonSerializer.Serialize<ILog>(log)));
            }
        }

        private List<ILog> ReadLogs(string path) {
            if (!File.Exists(path)) {
                return new List<ILog>();
            }
            // Blank lines are skipped, and each remaining line is read back as the concrete Log
            // type.
            return File.ReadAllLines(path)
                .Where((line) => !string.IsNullOrEmpty(line))
                .Select((line) => (ILog)JsonSerializer.Deserialize<Log>(line))
                .ToList();
        }

        private string GetLogFilePath() {
            return string.Format("{0}/{1}", RootDirectory, LOG_FILE_NAME);
        }

        private string GetUploadFilePath(int index) {
            return string.Format("{0}/log{1}.log", RootDirectory, index);
        }

        //the N of each log{N}.log, oldest first
        private List<int> GetUploadFileIndices() {
            List<int> indices = new List<int>();
            if (Directory.Exists(RootDirectory)) {
                foreach (string path in Directory.GetFiles(RootDirectory, "log*.log")) {
                    int index;
                    // Substring(3) strips the "log" prefix to leave N. log.log also matches the
                    // pattern, but its empty remainder fails to parse, so it is left out.
                    if (int.TryParse(Path.GetFileNameWithoutExtension(path).Substring(3), out index)) {
                        indices.Add(index);
                    }
                }
            }
            // A numeric sort, so log10 comes after log9, unlike a sort by file name.
            indices.Sort();
            return indices;
        }
    }
}
