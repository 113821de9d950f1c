/*
 * Extracts entries from a zip archive into a destination directory as a step-wise operation whose
 * work runs inside an iterator created by the constructor. Callers can set ReadsPerStep (or
 * MBPerStep) and FilesPerStep to make the iterator pause after that many buffer reads or extracted
 * files; with both left at 0, the whole archive is extracted in one advance. Each entry's target
 * folder is resolved to a full path and checked against the destination before any file is
 * created. Progress is the compressed stream's position times the reciprocal of its length, and
 * UnpackedFilePaths is filled only after the last entry.
 */
using UnityEngine;
using System.Collections;
using eldalio.Operations;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;

namespace Zenvoro.Content
{
    /// <summary>
    /// SharpZipLib wrapper.
    /// Zenvoro.Content.ZipUnpackOp
    /// </summary>
    public class ZipUnpackOp
        : SimpleOperation<IZipUnpackOp>
        , IZipUnpackOp
    {
        /// <summary>
        /// Without an explicit destination, files are extracted into the folder that contains the
        /// zip file.
        /// </summary>
        public ZipUnpackOp(string zipFilepath)
            : this(zipFilepath, Path.GetDirectoryName(zipFilepath))
        {

        }

        public ZipUnpackOp(string zipFilepath, string destDirectory)
            : this(zipFilepath, destDirectory, null, 0)
        {

        }

        /// <summary>
        /// Stays 2048 bytes unless a positive bufferSize is passed to the full constructor, which
        /// is allowed to assign this readonly field.
        /// </summary>
        private readonly int bufferSize = 2048;

        /// <summary>
        /// A chosenEntryPaths of null extracts every entry; otherwise only entries whose name
        /// exactly equals one of the given paths are extracted.
        /// </summary>
        public ZipUnpackOp(string zipFilepath, string destDirectory, string[] chosenEntryPaths, uint bufferSize = 0)
        {
            UnpackedFilePaths = null;
            FilesPerStep = 0;
            ReadsPerStep = 0;

            if (bufferSize > 0)
            {
                this.bufferSize = (int)bufferSize;
            }

            curOp = UnzipEnumerator(zipFilepath, destDirectory, chosenEntryPaths);
        }

        public string UnzipDirectory
        {
            get
            {
                return unzipDirectory;
            }
        }

        public string[] UnpackedFilePaths
        {
            get;
            private set;
        }

        public uint FilesPerStep
        {
            get;
            set;
        }

        public uint ReadsPerStep
        {
            get;
            set;
        }

        /// <summary>
        /// Converts between reads per step and megabytes per step using bufferSize. With 2048
        /// bytes, one read is 0.001953125 MB, so a ReadsPerStep of 512 reads back as 1 MB, setting
        /// 1 MB stores 512, and setting 0.5 stores 256. The setter stores 0 for zero, negative or
        /// NaN values and truncates any fraction of a read.
        /// </summary>
        public float MBPerStep
        {
            get
            {
                if (ReadsPerStep > 0)
                {
                    return (((float)bufferSize) / 1048576.0f) * ((float)ReadsPerStep);
                }
                return 0;
            }
            set
            {
                ReadsPerStep = !(value > 0) ? 0 : ((uint)(value / (((float)bufferSize) / 1048576.0f)));
            }
        }

        public int BufferSize
        {
            get
            {
                return bufferSize;
            }
        }

        private IEnumerator UnzipEnumerator(string atFilepath, string toDirectory, string[] chosenEntryPaths)
        {
            if (string.IsNullOrEmpty(atFilepath))
            {
                throw new System.Exception("No filepath was provided");
            }

            if (string.IsNullOrEmpty(toDirectory))
            {
                throw new System.Exception("No directory was provided");
            }
            // The destination is made absolute so that the containment check below compares full
            // paths.
            toDirectory = Path.GetFullPath(toDirectory);

            unzipDirectory = toDirectory;

            var unpackedFiles = new System.Collections.Generic.List<string>();

            System.Action<System.Exception> unzipExceptionHandler = (ex) =>
            {
                if (zStream != null)
                {
                    zStream.Close();
                }
                if (inStream != null)
                {
                    inStream.Close();
                }
                if (outStream != null)
                {
                    outStream.Close();
                }
                throw new System.Exception("Error unzipping. Check inner exception for more details.", ex);
            };

            try
            {
                inStream = File.OpenRead(atFilepath);
                zStream = new ZipInputStream(inStream);
            }
            catch (System.Exception ex)
            {
                unzipExceptionHandler(ex);
            }

            // A zero-length archive gives a factor of 0 instead of dividing by zero. Otherwise
            // progress is the position times this factor, so position 1000 in a 4000-byte file
            // reports 0.25.
            float oneOverZFileLength = inStream.Length <= 0.0f
                ? 0.0f
                : (1.0f / ((float)inStream.Length));
            int counterFiles = 0;
            int counterReads = 0;
            int dataCap = bufferSize;
            byte[] data = new byte[dataCap];


            ZipEntry zEntry;
            while ((zEntry = zStream.GetNextEntry()) != null)
            {
                if (chosenEntryPaths != null && !System.Linq.Enumerable.Any(chosenEntryPaths, (p) => p == zEntry.Name))
                {
                    continue;
                }
                // Path.GetFullPath resolves '..' segments, so an entry named ../x/file.txt
                // resolves outside toDirectory and the handler throws before anything is created.
                string tmpDirectory = Path.GetDirectoryName(zEntry.Name);
                if (!string.IsNullOrEmpty(tmpDirectory))
                {
                    tmpDirectory = Path.GetFullPath(Path.Combine(toDirectory, tmpDirectory));
                    if (!IsInsideDirectory(tmpDirectory, toDirectory))
                    {
                        unzipExceptionHandler(new IOException("Entry is outside the target directory: " + zEntry.Name));
                    }
                }
                else
                {
                    tmpDirectory = toDirectory;
                }
                string tmpFileName = Path.GetFileName(zEntry.Name);
                // Entries without a file name part, such as directory entries, create neither a
                // file nor a folder.
                if (!string.IsNullOrEmpty(tmpFileName))
                {
                    // The path is joined with '/' and recorded in UnpackedFilePaths in this form.
                    var newFilePath = string.Format("{0}/{1}", tmpDirectory, tmpFileName);

                    try
                    {
                        Directory.CreateDirectory(tmpDirectory);
                        outStream = File.Create(newFilePath);
                    }
                    catch (System.Exception ex)
                    {
                        unzipExceptionHandler(ex);
                    }

                    int size = 0;
                    bool finished = false;

                    while (!finished)
                    {
                        try
                        {
                            size = zStream.Read(data, 0, dataCap);

                            // The read that returns 0 marks the entry finished; its write then
                            // writes nothing.
                            finished = (size <= 0);

                            curProgress = ((float)zStream.Position) * oneOverZFileLength;

                            outStream.Write(data, 0, size);
                        }
                        catch (System.Exception ex)
                        {
                            unzipExceptionHandler(ex);
                        }

                        // counterReads is not reset between entries, so a step can end partway
                        // through one file, and the count carries over into the next file.
                        if (ReadsPerStep > 0 && ++counterReads >= ReadsPerStep)
                        {
                            counterReads -= (int)(ReadsPerStep);
                            yield return false;
                        }
                    }

                    try
                    {
                        outStream.Close();
                        outStream = null;
                        unpackedFiles.Add(newFilePath);
                    }
                    catch (System.Exception ex)
                    {
                        unzipExceptionHandler(ex);
                    }

                    // A FilesPerStep pause comes only after the file has been closed and recorded.
                    if (FilesPerStep != 0 && ++counterFiles >= FilesPerStep)
                    {
                        counterFiles -= (int)(FilesPerStep);
                        yield return false;
                    }
                }
                // Progress is also updated for skipped entries and for entries without a file
                // name.
                curProgress = ((float)zStream.Position) * oneOverZFileLength;
            }

            zStream.Close();
            zStream = null;

            inStream.Close();
            inStream = null;

            curProgress = 1.0f;

            // Until this line runs, UnpackedFilePaths stays null.
            this.UnpackedFilePaths = unpackedFiles.ToArray();
        }

        /// <summary>
        /// Trailing separators are trimmed from both paths. The path then counts as inside when it
        /// equals the base or starts with the base plus a separator, compared ordinally; with base
        /// /data/out, /data/out/a passes but /data/outside does not.
        /// </summary>
        private static bool IsInsideDirectory(string path, string baseDirectory)
        {
            var basePath = baseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var fullPath = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return fullPath == basePath
                || fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, System.StringComparison.Ordinal);
        }

        /// <summary>
        /// Closes any stream left open, drops curOp and sets disposed; later calls do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (inStream != null)
                {
                    inStream.Close();
                    inStream = null;
                }
                if (outStream != null)
                {
                    outStream.Close();
                    outStream = null;
                }
                if (zStream != null)
                {
                    zStream.Close();
                    zStream = null;
                }

                curOp = null;
            }

            disposed = true;
        }

        private string unzipDirectory;
        private Stream inStream;
        private Stream outStream;
        private ZipInputStream zStream;
        private bool disposed = false;
    }
}
