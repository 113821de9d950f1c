/*
 * Packs a set of files into a single zip archive as a step-wise operation: the constructor only
 * creates an iterator, and the copying happens as that iterator is advanced. It yields after every
 * 2048-byte read that returned data. Entry names are made relative to the deepest directory shared
 * by all input paths, so the archive keeps their folder layout. The streams in use are kept in
 * fields so that both the error handler and Dispose can close them. ZipFilePath is set only once
 * the archive has been finished.
 */
using UnityEngine;
using System.Collections;
using eldalio.Operations;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using System.Collections.Generic;

namespace Zenvoro.Content
{
    /// <summary>
    /// SharpZipLib wrapper.
    /// Zenvoro.Content.ZipPackOp
    /// </summary>
    public class ZipPackOp
        : SimpleOperation<IZipPackOp>
        , IZipPackOp
    {
        /// <summary>
        /// Nothing is read or written here; the work starts when the base operation advances curOp.
        /// </summary>
        public ZipPackOp(string[] filepathsToZip, string destFilepath)
        {
            curOp = ZipEnumerator(filepathsToZip, destFilepath);
        }

        public string ZipFilePath
        {
            get
            {
                return zipFilePath;
            }
        }

        /// <summary>
        /// The archive is placed beside the directory: trailing slashes are removed and '.zip' is
        /// appended, so 'Assets/Data/' becomes 'Assets/Data.zip'.
        /// </summary>
        public static ZipPackOp ZipDirectory(string directoryToZip)
        {
            var destFilepath = directoryToZip;
            while (destFilepath.EndsWith("/"))
            {
                destFilepath = destFilepath.Remove(destFilepath.Length - 1);
            }

            destFilepath += ".zip";

            return ZipDirectory(directoryToZip, destFilepath);
        }

        public static ZipPackOp ZipDirectory(string directoryToZip, string destFilepath)
        {
            // The file list is collected now, when the operation is created, so files added to the
            // directory afterwards are not packed.
            var filepathsToZip = GetFilepathsOutOfDirectory(directoryToZip, true);

            return new ZipPackOp(filepathsToZip, destFilepath);
        }

        /// <summary>
        /// Lists the files of dir first, then, when recursive is true, those of each subdirectory
        /// in turn, depth first.
        /// </summary>
        private static string[] GetFilepathsOutOfDirectory(string dir, bool recursive)
        {
            var filepaths = new List<string>();
            filepaths.AddRange(Directory.GetFiles(dir));
            if (recursive)
            {
                var dirs = Directory.GetDirectories(dir);
                foreach (var d in dirs)
                {
                    filepaths.AddRange(GetFilepathsOutOfDirectory(d, recursive));
                }
            }
            return filepaths.ToArray();
        }

        /// <summary>
        /// Narrows best to the leading run of whole directory names it shares with each path's
        /// directory. With / as the separator and inputs a/b/c/x.txt and a/b/d/y.txt, best starts
        /// as a/b/c; for a/b/d the segments a and a/b match but a/b/d does not, so the result is
        /// a/b and the entries are named c/x.txt and d/y.txt. Appending a separator before
        /// comparing stops a/bc from matching a/b.
        /// </summary>
        private static string GetSharedDirectory(string[] fromFilepaths)
        {
            if (fromFilepaths.Length > 0)
            {
                string best = Path.GetDirectoryName(fromFilepaths[0]);
                var delim = new char[] { Path.DirectorySeparatorChar };

                for (int i = 0; i < fromFilepaths.Length; i++)
                {
                    string curDir = Path.GetDirectoryName(fromFilepaths[i]);
                    string curStr = string.Empty;

                    if (curDir == best)
                    {
                        continue;
                    }

                    var curDirSplit = curDir.Split(delim, System.StringSplitOptions.None);

                    string mostMatched = best;

                    for (int j = 0; j < curDirSplit.Length; j++)
                    {
                        curStr += curDirSplit[j];

                        if (!curDir.StartsWith(curStr)
                            || !(best + Path.DirectorySeparatorChar).StartsWith(curStr + Path.DirectorySeparatorChar))
                        {
                            break;
                        }

                        mostMatched = curStr;

                        curStr += Path.DirectorySeparatorChar;
                    }

                    best = mostMatched;
                }

                return best;
            }

            // An empty input list gives an empty string, which makes entry names use the full
            // input paths.
            return string.Empty;
        }

        /// <summary>
        /// compressionLevel defaults to 0, which SharpZipLib treats as no compression.
        /// </summary>
        private IEnumerator ZipEnumerator(string[] filepathsToZip, string destFilepath, int compressionLevel = 0)
        {
            if (filepathsToZip == null || filepathsToZip.Length == 0)
            {
                throw new System.Exception("No filepaths were provided.");
            }

            if (string.IsNullOrEmpty(destFilepath))
            {
                throw new System.Exception("No destination directory was provided.");
            }

            // Closes whichever streams are open, then throws a wrapping exception with the
            // original as its inner exception, so every call ends the iterator.
            System.Action<System.Exception> zipExceptionHandler = (ex) =>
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
                throw new System.Exception("Error zipping. Check inner exception for more details.", ex);
            };

            try
            {
                outStream = File.Create(destFilepath);
                zStream = new ZipOutputStream(outStream);
                zStream.SetLevel(compressionLevel);
            }
            catch (System.Exception ex)
            {
                zipExceptionHandler(ex);
            }

            string commonDir = GetSharedDirectory(filepathsToZip);

            for (int i = 0; i < filepathsToZip.Length; i++)
            {
                var curPath = filepathsToZip[i];

                // Removing commonDir.Length + 1 characters drops the shared directory and the
                // separator after it.
                var relPath = string.IsNullOrEmpty(commonDir) ?
                    curPath :
                    curPath.Remove(0, commonDir.Length + 1);

                try
                {
                    // Open Entry

                    ZipEntry entry = new ZipEntry(
                        ZipEntry.CleanName(relPath)
                        );

                    // Every entry is stamped with the current UTC time, not the source file's
                    // timestamp.
                    entry.DateTime = System.DateTime.UtcNow;

                    inStream = File.OpenRead(curPath);

                    // The entry size is taken from the file length before PutNextEntry writes the
                    // entry header.
                    entry.Size = inStream.Length;

                    zStream.PutNextEntry(entry);
                }
                catch (System.Exception ex)
                {
                    zipExceptionHandler(ex);
                }

                int dataCap = 2048;
                int size = dataCap;
                byte[] data = new byte[dataCap];

                // size starts at dataCap only so the loop is entered; the read that returns 0 ends
                // it, after a write of zero bytes.
                while (size > 0)
                {
                    try
                    {
                        size = inStream.Read(data, 0, dataCap);

                        zStream.Write(data, 0, size);
                    }
                    catch (System.Exception ex)
                    {
                        zipExceptionHandler(ex);
                    }

                    // Pausing only after a read that returned data means an empty file adds no
                    // step of its own.
                    if (size > 0)
                    {
                        yield return false;
                    }
                }

                // CloseEntry must come before the next PutNextEntry. inStream is set to null so
                // that neither Dispose nor the error handler closes it again.
                zStream.CloseEntry();
                inStream.Close();
                inStream = null;
            }

            // Finish writes the archive's central directory before the streams are closed.
            zStream.Finish();
            zStream.Close();
            zStream = null;

            outStream.Close();
            outStream = null;

            zipFilePath = destFilepath;
        }

        /// <summary>
        /// Closes any stream left open when the operation is disposed before finishing and drops
        /// the reference to the iterator; later calls do nothing.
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

        private string zipFilePath;
        private Stream inStream;
        private Stream outStream;
        private ZipOutputStream zStream;
        private bool disposed = false;
    }
}
