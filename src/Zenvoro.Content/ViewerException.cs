using System;

namespace Zenvoro.Content
{
	/// <summary>
	/// A viewer's failure to initialise or load, with its error code.
	/// </summary>
	public class ViewerException : Exception
	{
		public ViewerException(string message, ViewerErrorCode errorCode)
			: base(message)
		{
			ErrorCode = errorCode;
		}

		public ViewerException(string message, ViewerErrorCode errorCode, Exception innerException)
			: base(message, innerException)
		{
			ErrorCode = errorCode;
		}

		/// <summary>
		/// Set only by the constructors, so every instance carries a code alongside its message.
		/// </summary>
		public ViewerErrorCode ErrorCode { get; private set; }
	}
}
