/*
 * Pairs a value with a root directory; the parameterless constructor leaves both unset, at
 * default(T) and null.
 */
namespace Brilarex.Data
{
	public class DataMap<T> : IDataMap<T>
	{
		public T Data { get; set; }

		public System.IO.DirectoryInfo RootDirectory { get; set; }

		public DataMap ()
			: this(default(T), null) {}

		public DataMap (T Data, System.IO.DirectoryInfo RootDirectory)
		{
			this.Data = Data;
			this.RootDirectory = RootDirectory;
		}
	}
}
