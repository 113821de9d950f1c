using System;
using System.Collections;
using System.IO;
using eldalio.Operations;

namespace Zenvoro.Content.Cache
{
	/// <summary>
	/// Post-download logic for a zip: unpacks the downloaded file into a fresh folder under the unpack root,
	/// checks what came out, runs the post-unpack logic on that folder, then removes it.
	/// </summary>
	public class PostCacheUnzipOp : SimpleOperation<PostCacheUnzipOp>
	{
		public PostCacheUnzipOp(IDownloadCacheEntry forEntry, string unpackRootDirectory, UnpackValidityDelegate validityCB, PostUnpackLogicDelegate postUnpackLogic, ProgressDelegate progressCB)
		{
			// Each op unpacks into a new GUID-named folder, so ops running at the same time never
			// share one.
			curOp = UnpackLogic(forEntry, unpackRootDirectory + "/" + Guid.NewGuid().ToString("N"), validityCB, postUnpackLogic, progressCB);
		}

		// With skipIfNotUpdated there is nothing to do when the download left the cache as it was
		// (its path may then be a virtual entry's, not a file).
		public static PostDownloadLogicFactory GeneratePostDownloadLogicFactoryFunc(string unpackRootDirectory, UnpackValidityDelegate validityCB, PostUnpackLogicDelegate postUnpackLogic, bool skipIfNotUpdated)
		{
			return (forEntry, progressCB) =>
			{
				if (skipIfNotUpdated && !forEntry.UpdatedCache)
				{
					return null;
				}
				return new PostCacheUnzipOp(forEntry, unpackRootDirectory, validityCB, postUnpackLogic, progressCB);
			};
		}

		private IEnumerator UnpackLogic(IDownloadCacheEntry forEntry, string unpackDirectory, UnpackValidityDelegate validityCB, PostUnpackLogicDelegate postUnpackLogic, ProgressDelegate progressCB)
		{
			try
			{
				ZipUnpackOp unzipOp = new ZipUnpackOp(forEntry.FullFilePath, unpackDirectory);
				while (unzipOp.MoveNext())
				{
					// Unpacking fills the first half of the progress, 0 to 0.5; the post-unpack
					// step reports through progressCB.
					curProgress = unzipOp.Progress * 0.5f;
					yield return false;
				}
				// The unpack op keeps its failure instead of throwing; it is rethrown here with
				// the URL.
				if (unzipOp.Exception != null)
				{
					throw new Exception("Failed to unpack '" + forEntry.Url + "'", unzipOp.Exception);
				}
				// Validity is checked before any post-unpack work, so content that fails the check
				// is never processed.
				if (!validityCB(unpackDirectory, forEntry))
				{
					throw new Exception("The files unpacked from '" + forEntry.Url + "' are not valid");
				}
				curProgress = 0.5f;

				ISimpleOp postOp = postUnpackLogic(unpackDirectory, forEntry, progressCB);
				while (postOp.MoveNext())
				{
					yield return false;
				}
				if (postOp.Exception != null)
				{
					throw new Exception("Failed to process the files unpacked from '" + forEntry.Url + "'", postOp.Exception);
				}
				curProgress = 1f;
			}
			finally
			{
				// This runs on success, on failure and when the enumerator is disposed early, so
				// the post-unpack logic must copy out whatever it keeps.
				if (Directory.Exists(unpackDirectory))
				{
					Directory.Delete(unpackDirectory, true);
				}
			}
		}
	}
}
