/*
 * Pairs a loaded data value with the root directory holding its files.
 */
using UnityEngine;
using System.IO;

namespace Brilarex.Data {
	public delegate string GenerateCacheStringDelegate<TInputData>(TInputData data);

	public interface IDataMap<T> {
	  T Data { get; }
	
	  DirectoryInfo RootDirectory { get; }
	}
}
