using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using eldalio.Operations;

namespace Zenvoro.Content.ARP {
    /// <summary>
    /// This Operation represents the act of unpacking an ARP file.
    /// Use the static OpenUnpackedARP method to open a local-storage arp and retrieve the manifest from it instead.
    /// </summary>
    public class ARPUnpackOp : SimpleOperation<IARPUnpackOp>, IARPUnpackOp, ICompletionChecker {
        private IARPManifest contentManifest;
        private ZipUnpackOp unzipOp;
        private bool disposed;

        /// <summary>
        /// This private constructor is used by two public functions so that overload signatures don't interfere with the ability to have destDirectory as an optional parameter
        /// </summary>
        private ARPUnpackOp() { }

        /// <summary>
        /// The operation's primary constructor to create a new one that will unpack an Arena Packet file.  This operation will wait while unpacking happens.
        /// </summary>
        /// <param name="appInfo">App Info is necessary to understand the packet file and if it is supported.  Since unpacking unpacks an ARP for the current device, this value is looked up on the app.</param>
        /// <param name="arpFilepath">The path to the ARP file to unpack.</param>
        public ARPUnpackOp(IARPAppInfo appInfo, string arpFilepath) : this(appInfo, arpFilepath, null) { }

        /// <summary>
        /// The operation's secondary constructor to create a new one that will unpack an Arena Packet file to a destination directory.  This operation will wait while unpacking happens.
        /// </summary>
        /// <param name="appInfo">App Info is necessary to understand the packet file and if it is supported.  Since unpacking unpacks an ARP for the current device, this value is looked up on the app.</param>
        /// <param name="arpFilepath">The path to the ARP file to unpack.</param>
        /// <param name="destDirectory">The location to unpack the ARP</param>
        public ARPUnpackOp(IARPAppInfo appInfo, string arpFilepath, string destDirectory) {
            // The iterator body does not run here; unzipping, and any exception it throws, starts
            // only at the first MoveNext.
            this.curOp = this.UnpackOperation(appInfo, arpFilepath, destDirectory);
        }

        /// <summary>
        /// The manifest contained in the unpacked ARP, if it has successfully loaded.
        /// </summary>
        public IARPManifest UnpackedManifest {
            get { return this.contentManifest; }
        }

        /// <summary>
        /// A static helper method that opens a folder that contains an unpacked ARP.  This is a synchronous procedure that parses the manifest.
        /// This method creates an ARPUnpackOperation and uses MoveNext until the operation completes and returns the new manifest, or a manifest parse fails.
        /// </summary>
        /// <param name="appInfo">The app info that describes the library, used to make sure the manifest versions are supported at worst and the build version the best.</param>
        /// <param name="atDirectory">The absolute directory of the folder that is storing the manifest.</param>
        /// <returns></returns>
        public static IARPManifest OpenUnpackedARP(IARPAppInfo appInfo, string atDirectory) {
            var op = ParseOpForUnpackedARP(appInfo, atDirectory);
            // Drives the whole operation on the calling thread, so the caller blocks until IsDone
            // turns true.
            while (!op.IsDone) {
                op.MoveNext();
            }
            // Failures are logged rather than thrown; the caller sees them only as a null
            // manifest.
            if (!string.IsNullOrEmpty(op.Error)) {
                Debug.LogWarning("Error opening unpacked arp at: " + atDirectory + "\n" + op.Error);
            }
            return op.UnpackedManifest;
        }

        /// <summary>
        /// Creates an unpack operation that, when finished, parses a manifest file in the provided directory.
        /// </summary>
        /// <param name="appInfo">The app info that describes the library, used to make sure the manifest versions are supported at worst and the build version the best.</param>
        /// <param name="atDirectory">The absolute directory of the folder that is storing the manifest.</param>
        /// <returns></returns>
        public static ARPUnpackOp ParseOpForUnpackedARP(IARPAppInfo appInfo, string atDirectory) {
            var op = new ARPUnpackOp();
            // The private constructor leaves curOp unset, so the load step must be attached before
            // the op is handed out.
            op.curOp = op.LoadManifestOperation(appInfo, atDirectory);
            return op;
        }

        private IEnumerator UnpackOperation(IARPAppInfo appInfo, string arpFilepath, string destDirectory) {
            // A null or empty destination lets ZipUnpackOp choose the folder; the manifest is then
            // read from its UnzipDirectory.
            if (!string.IsNullOrEmpty(destDirectory)) {
                this.unzipOp = new ZipUnpackOp(arpFilepath, destDirectory);
            }
            else {
                this.unzipOp = new ZipUnpackOp(arpFilepath);
            }
            while (!this.unzipOp.IsDone) {
                this.unzipOp.MoveNext();
                //I realize this isn't exactly 'correct' but I don't see a way to calculate progress outside the scope of the unzip operation.  
                //if this were really important you could copy the whole unpacking operation to this class and move this progress logic inside it?
                this.curProgress = this.unzipOp.Progress;
                // One unzip step per outer step, so the caller's loop or coroutine gets control
                // back between steps.
                yield return false;
            }
            if (!string.IsNullOrEmpty(this.unzipOp.Error)) {
                throw new System.Exception("Failed to unpack file.", this.unzipOp.Exception);
            }
            //attempt to parse the unzipped file...
            var loadOp = this.LoadManifestOperation(appInfo, this.unzipOp.UnzipDirectory);
            // Stepping the inner iterator here, rather than handing it off, lets its exceptions
            // surface through this op's own MoveNext.
            while (loadOp.MoveNext()) {
                yield return false;
            }
        }

        private IEnumerator LoadManifestOperation(IARPAppInfo appInfo, string atDirectory) {
            string manifestBaseDir = atDirectory;
            // Joined with '/': a directory "arp" gives "arp/manifest.xml".
            string manifestFile = atDirectory + "/manifest.xml";
            return this.LoadManifestOperation(appInfo, manifestFile, manifestBaseDir);
        }

        /// <summary>
        /// Loads a manifest files, and sets its relative base directory if not null or empty, and returns the manifest.  
        /// </summary>
        /// <param name="manifestFilePath"></param>
        /// <param name="baseDirectory"></param>
        /// <returns></returns>
        private IEnumerator LoadManifestOperation(IARPAppInfo appInfo, string manifestFilePath, string baseDirectory) {
            // Because this is an iterator, these checks run on the first MoveNext, not when the op
            // is created.
            if (appInfo == null) {
                throw new System.Exception("No app info provided");
            }
            if (!File.Exists(manifestFilePath)) {
                throw new System.Exception("Failed to find the manifest file.: " + manifestFilePath);
            }
            var arpManifest = ARPManifestParser.ManifestFromText(File.ReadAllText(manifestFilePath), appInfo);
            if (arpManifest == null) {
                throw new System.Exception("Failed to generate a manifest from the manifest.xml file.");
            }
            if (!string.IsNullOrEmpty(baseDirectory)) {
                arpManifest.SetBaseDirectory(baseDirectory);
            }
            // Assigned only after every check has passed, so UnpackedManifest stays null whenever
            // the unzip or the parse fails.
            this.contentManifest = arpManifest;
            yield break;
        }

        /// <summary>
        /// A second call does nothing. unzipOp is disposed only on the disposing path, but curOp is
        /// dropped either way.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (!disposed) {
                if (disposing && unzipOp != null) {
                    unzipOp.Dispose();
                    unzipOp = null;
                }
                curOp = null;
            }
            disposed = true;
        }
    }
}
