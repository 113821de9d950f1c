/*
 * Declares a per-ID store on disk where each ID can hold a data record, a set of files in its own
 * directory, or both, with separate Has, Drop and Set calls for each part. Data goes in as
 * TInputData and comes back as TOutputData, so an implementation converts between the two.
 */
using UnityEngine;
using System;
using eldalio.Operations;

namespace Brilarex.Data {
	/// <summary>
	/// Rebuilds an output object from its cached string form.
	/// </summary>
	public delegate TOutputData LoadObjectFromCacheStringDelegate<TOutputData>(string fromCacheString);

	public interface IFileSystemDataBridge<TInputData, TOutputData> {
	  string StorageDir { get; }

	  TOutputData[] GetCachedData();

	  TOutputData[] GetCachedData(Predicate<TOutputData> match);

	  string[] GetCachedIDs();

	  bool HasID(string id);

		bool HasData(string id);

		bool HasFiles(string id);

		TOutputData GetData(string id);

		string GetDataDirectory(string id);

		IDataMap<TOutputData> GetDataMap(string id);

		string[] GetDataFiles(string id);

		void DropAll();

		void DropID(string id);

		void DropData(string id);

		void DropFiles(string id);

		int DropAllIDs(Predicate<string> match);

    string[] FindAllIDs(Predicate<string> match);

    void Set(string id, TInputData data);

		bool SetFiles(string id, string intoRelDir, bool copy, params string[] filePaths);

		bool SetFilesFromDirectory(string id, string intoRelDir, bool copy, string directory);

		bool InsertFiles(string id, string intoRelDir, bool copy, params string[] filePaths);

		long GetFileSize(string id);

		long GetFileSize(string id, bool filesOnly);

		/// <summary>
		/// The nullable result leaves room for an ID with no recorded time.
		/// </summary>
		DateTime? GetCacheTimeUTC(string id);

		void SetCacheTime(string id, DateTime toTime);
	}
}
