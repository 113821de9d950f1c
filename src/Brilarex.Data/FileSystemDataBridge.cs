using System;
using System.Collections.Generic;
using System.IO;

namespace Brilarex.Data
{
	/// <summary>
	/// A database kept in a folder: one folder for each (escaped) id, holding the id's record as
	/// the string that the write handler makes of it, a folder of files and a cache time.
	/// Records are read from disk on each call, so every GetData gives a fresh object.
	/// </summary>
	public class FileSystemDataBridge<TInputData, TOutputData> : IFileSystemDataBridge<TInputData, TOutputData>
	{
		private const string DataFileName = "data.txt";
		private const string FilesDirName = "files";
		private const string CacheTimeFileName = "cachetime.txt";

		private LoadObjectFromCacheStringDelegate<TOutputData> loadHandler;
		private GenerateCacheStringDelegate<TInputData> writeHandler;

		public string DataBaseRootDir { get; set; }

		public string StorageDir
		{
			get { return DataBaseRootDir; }
		}

		public void SetLoadFromCacheStringHandler(LoadObjectFromCacheStringDelegate<TOutputData> handler)
		{
			loadHandler = handler;
		}

		public void SetWriteToCacheStringHandler(GenerateCacheStringDelegate<TInputData> handler)
		{
			writeHandler = handler;
		}

		#region Queries

		/// <summary>
		/// Every record is read and loaded from disk again on each call.
		/// </summary>
		public TOutputData[] GetCachedData()
		{
			return GetCachedData(null);
		}

		public TOutputData[] GetCachedData(Predicate<TOutputData> match)
		{
			var found = new List<TOutputData>();
			foreach (var id in GetCachedIDs())
			{
				var data = GetData(id);
				// An id with no data file, or whose load returns null, is left out.
				if (data != null && (match == null || match(data)))
					found.Add(data);
			}
			return found.ToArray();
		}

		public string[] GetCachedIDs()
		{
			if (!Directory.Exists(DataBaseRootDir))
				return new string[0];

			var ids = new List<string>();
			foreach (var dir in Directory.GetDirectories(DataBaseRootDir))
				ids.Add(Uri.UnescapeDataString(Path.GetFileName(dir)));
			ids.Sort(StringComparer.Ordinal);
			return ids.ToArray();
		}

		public string[] FindAllIDs(Predicate<string> match)
		{
			var ids = GetCachedIDs();
			// A null match returns every id.
			return match == null ? ids : Array.FindAll(ids, match);
		}

		public bool HasID(string id)
		{
			return !string.IsNullOrEmpty(id) && Directory.Exists(IDDirectory(id));
		}

		public bool HasData(string id)
		{
			return !string.IsNullOrEmpty(id) && File.Exists(DataFile(id));
		}

		public bool HasFiles(string id)
		{
			// Empty subfolders count as no files. Only a file at some depth makes this true.
			return !string.IsNullOrEmpty(id)
				&& Directory.Exists(FilesDirectory(id))
				&& Directory.GetFiles(FilesDirectory(id), "*", SearchOption.AllDirectories).Length > 0;
		}

		public TOutputData GetData(string id)
		{
			if (!HasData(id))
				return default(TOutputData);

			// The load handler must be set before this is called.
			return loadHandler(File.ReadAllText(DataFile(id)));
		}

		/// <summary>
		/// The absolute path of the id's files folder, whether or not it exists yet.
		/// </summary>
		public string GetDataDirectory(string id)
		{
			return Path.GetFullPath(FilesDirectory(id));
		}

		public IDataMap<TOutputData> GetDataMap(string id)
		{
			return new DataMap<TOutputData>(GetData(id), new DirectoryInfo(GetDataDirectory(id)));
		}

		public string[] GetDataFiles(string id)
		{
			if (!HasFiles(id))
				return new string[0];

			return Directory.GetFiles(GetDataDirectory(id), "*", SearchOption.AllDirectories);
		}

		/// <summary>
		/// The size of the id's files.
		/// </summary>
		public long GetFileSize(string id)
		{
			return GetFileSize(id, true);
		}

		public long GetFileSize(string id, bool filesOnly)
		{
			// When filesOnly is false, the data file and the cache-time file are counted too.
			string dir = string.IsNullOrEmpty(id) ? null : filesOnly ? FilesDirectory(id) : IDDirectory(id);
			if (string.IsNullOrEmpty(id) || !Directory.Exists(dir))
				return 0;

			long size = 0;
			foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
				size += new FileInfo(file).Length;
			return size;
		}

		public DateTime? GetCacheTimeUTC(string id)
		{
			if (string.IsNullOrEmpty(id) || !File.Exists(CacheTimeFile(id)))
				return null;

			long ticks;
			// The cache time is stored as UTC ticks. A missing or unreadable value gives null.
			if (!long.TryParse(File.ReadAllText(CacheTimeFile(id)).Trim(), out ticks))
				return null;
			return new DateTime(ticks, DateTimeKind.Utc);
		}

		#endregion

		#region Changes

		public void Set(string id, TInputData data)
		{
			Directory.CreateDirectory(IDDirectory(id));
			File.WriteAllText(DataFile(id), writeHandler(data));
		}

		public void SetCacheTime(string id, DateTime toTime)
		{
			Directory.CreateDirectory(IDDirectory(id));
			// ToUniversalTime treats a time of Unspecified kind as local.
			File.WriteAllText(CacheTimeFile(id), toTime.ToUniversalTime().Ticks.ToString());
		}

		/// <summary>
		/// Replaces the id's files with the given files, put in intoRelDir under its files folder.
		/// False, with nothing changed, when a file doesn't exist.
		/// </summary>
		public bool SetFiles(string id, string intoRelDir, bool copy, params string[] filePaths)
		{
			// Every path is checked before anything is dropped, so a missing file leaves the old
			// files in place.
			if (!AllFilesExist(filePaths))
				return false;

			DropFiles(id);
			return InsertFiles(id, intoRelDir, copy, filePaths);
		}

		/// <summary>
		/// Replaces the id's files with the contents of a folder, put in intoRelDir under its files folder.
		/// False when the folder doesn't exist.
		/// </summary>
		public bool SetFilesFromDirectory(string id, string intoRelDir, bool copy, string directory)
		{
			if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
				return false;

			string target = TargetDirectory(id, intoRelDir);
			// A source that already is the target needs no transfer.
			if (Path.GetFullPath(directory).TrimEnd('/', '\\') == target.TrimEnd('/', '\\'))
				return true;

			// A folder within the id's files would be dropped with them, so it is moved out of them first.
			string movedOut = null;
			// The trailing separator keeps a sibling such as "files2" from matching "files".
			if ((Path.GetFullPath(directory).TrimEnd('/', '\\') + Path.DirectorySeparatorChar).StartsWith(GetDataDirectory(id) + Path.DirectorySeparatorChar))
			{
				// This folder sits beside the files folder, not inside it. DropFiles therefore
				// leaves it alone, and the id folder is not removed as empty.
				movedOut = IDDirectory(id) + "/" + FilesDirName + ".moving";
				Directory.Move(directory, movedOut);
				directory = movedOut;
			}

			DropFiles(id);
			// When copy is false, the files are moved but the source's folders stay behind.
			TransferDirectory(directory, target, copy);
			if (movedOut != null)
				Directory.Delete(movedOut, true);
			return true;
		}

		/// <summary>
		/// Adds the given files to the id's files, in intoRelDir under its files folder; a file of the same name is replaced.
		/// False, with nothing changed, when a file doesn't exist.
		/// </summary>
		public bool InsertFiles(string id, string intoRelDir, bool copy, params string[] filePaths)
		{
			if (!AllFilesExist(filePaths))
				return false;

			string target = TargetDirectory(id, intoRelDir);
			Directory.CreateDirectory(target);
			foreach (var file in filePaths)
				TransferFile(file, Path.Combine(target, Path.GetFileName(file)), copy);
			return true;
		}

		public void DropAll()
		{
			if (Directory.Exists(DataBaseRootDir))
				Directory.Delete(DataBaseRootDir, true);
		}

		public void DropID(string id)
		{
			if (HasID(id))
				Directory.Delete(IDDirectory(id), true);
		}

		public void DropData(string id)
		{
			if (HasData(id))
				File.Delete(DataFile(id));
			// An id folder left with nothing in it is removed, so it no longer shows in
			// GetCachedIDs.
			RemoveIfEmpty(id);
		}

		public void DropFiles(string id)
		{
			if (!string.IsNullOrEmpty(id) && Directory.Exists(FilesDirectory(id)))
				Directory.Delete(FilesDirectory(id), true);
			RemoveIfEmpty(id);
		}

		public int DropAllIDs(Predicate<string> match)
		{
			var ids = FindAllIDs(match);
			foreach (var id in ids)
				DropID(id);
			return ids.Length;
		}

		#endregion

		#region Helpers

		// Dots are escaped too, so that no id names "." or "..".
		private string IDDirectory(string id)
		{
			// Example: the id "a/b.c" becomes the folder "a%2Fb%2Ec", which GetCachedIDs unescapes
			// back to "a/b.c".
			return string.Format("{0}/{1}", DataBaseRootDir, Uri.EscapeDataString(id).Replace(".", "%2E"));
		}

		private string DataFile(string id)
		{
			return string.Format("{0}/{1}", IDDirectory(id), DataFileName);
		}

		private string FilesDirectory(string id)
		{
			return string.Format("{0}/{1}", IDDirectory(id), FilesDirName);
		}

		private string CacheTimeFile(string id)
		{
			return string.Format("{0}/{1}", IDDirectory(id), CacheTimeFileName);
		}

		private string TargetDirectory(string id, string intoRelDir)
		{
			return string.IsNullOrEmpty(intoRelDir)
				? GetDataDirectory(id)
				: Path.GetFullPath(Path.Combine(GetDataDirectory(id), intoRelDir));
		}

		private void RemoveIfEmpty(string id)
		{
			if (HasID(id) && Directory.GetFileSystemEntries(IDDirectory(id)).Length == 0)
				Directory.Delete(IDDirectory(id));
		}

		private static bool AllFilesExist(string[] filePaths)
		{
			// A null array fails, but an empty array passes, so SetFiles with no paths just clears
			// the id's files.
			if (filePaths == null)
				return false;
			foreach (var file in filePaths)
				if (string.IsNullOrEmpty(file) || !File.Exists(file))
					return false;
			return true;
		}

		private static void TransferFile(string from, string to, bool copy)
		{
			if (copy)
				File.Copy(from, to, true);
			else
				File.Move(from, to, true);
		}

		private static void TransferDirectory(string from, string to, bool copy)
		{
			Directory.CreateDirectory(to);
			foreach (var file in Directory.GetFiles(from))
				TransferFile(file, Path.Combine(to, Path.GetFileName(file)), copy);
			foreach (var dir in Directory.GetDirectories(from))
				TransferDirectory(dir, Path.Combine(to, Path.GetFileName(dir)), copy);
		}

		#endregion
	}
}
