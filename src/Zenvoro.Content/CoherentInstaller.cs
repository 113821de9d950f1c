using System.Collections;
using System.IO;
using UnityEngine;
using eldalio.Operations;

namespace Zenvoro.Content
{
	// Installs the UI resources that ship with the app (StreamingAssets/uiresources) into a folder
	// that the page view loads them from, then raises CoherentInstallCompleteEvent.
	public class CoherentInstaller : MonoBehaviour
	{
		public event CoherentInstallCompleteDelegate CoherentInstallCompleteEvent;

		public string CustomInstallDir { get; set; }

		public string InstallDir
		{
			get
			{
				if (string.IsNullOrEmpty(CustomInstallDir))
				{
					return ARPAndroidCoherentInstaller.InstallDir;
				}
				return CustomInstallDir;
			}
		}

		CoherentInstallOp installOp;

		public void StartInstall(bool forceInstall)
		{
			installOp = new CoherentInstallOp(Application.streamingAssetsPath + "/uiresources", InstallDir, forceInstall);
		}

		void Update()
		{
			// MoveNext returning true means files remain. The completion event fires once, on the
			// first frame after it returns false.
			if (installOp == null || installOp.MoveNext())
			{
				return;
			}

			CoherentInstallOp finishedOp = installOp;
			// Cleared before raising the event so a handler can call StartInstall again without
			// the new operation being overwritten.
			installOp = null;
			if (CoherentInstallCompleteEvent != null)
			{
				CoherentInstallCompleteEvent(finishedOp.InstallDir, finishedOp.Skipped, finishedOp.Error);
			}
		}
	}

	// Where the installer puts the UI resources when no custom folder is given (the Android build's folder).
	public static class ARPAndroidCoherentInstaller
	{
		public static string InstallDir
		{
			get { return Application.temporaryCachePath + "/uiresources"; }
		}
	}

	// Copies each file that the install folder lacks or holds in another version; skipped when none.
	internal class CoherentInstallOp : SimpleOperation<ICoherentInstallOp>, ICoherentInstallOp
	{
		public string InstallDir { get; private set; }
		public bool Skipped { get; private set; }

		public CoherentInstallOp(string fromDir, string installDir, bool forceInstall)
		{
			InstallDir = installDir;
			curOp = Install(fromDir, forceInstall);
		}

		IEnumerator Install(string fromDir, bool forceInstall)
		{
			// A forced install deletes the folder first, so every file is copied again and Skipped
			// ends false unless the source is empty.
			if (forceInstall && Directory.Exists(InstallDir))
			{
				Directory.Delete(InstallDir, true);
			}

			string[] files = Directory.GetFiles(fromDir, "*", SearchOption.AllDirectories);
			Skipped = true;
			for (int i = 0; i < files.Length; ++i)
			{
				string target = Path.Combine(InstallDir, Path.GetRelativePath(fromDir, files[i]));
				// The copy is given the source's write time, so the next run finds the times equal
				// and skips that file.
				if (!File.Exists(target) || File.GetLastWriteTimeUtc(target) != File.GetLastWriteTimeUtc(files[i]))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					File.Copy(files[i], target, true);
					File.SetLastWriteTimeUtc(target, File.GetLastWriteTimeUtc(files[i]));
					Skipped = false;
				}
				// For example, 4 files gives 0.25, 0.5, 0.75, 1. With no files the loop never runs
				// and Skipped stays true.
				curProgress = (float)(i + 1) / files.Length;
				// One file is handled per frame.
				yield return false;
			}
		}
	}
}
