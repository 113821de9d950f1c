using System.Collections.Generic;
using UnityEngine;

namespace Zenvoro.Content.Cache
{
	/// <summary>
	/// A download through Unity's WWW: http and https, file URLs and plain paths.
	/// </summary>
	public class WWWBridge : IDownloadCacheWebBridge
	{
		private WWW www;

		public string Url { get; private set; }

		public bool Started { get { return www != null; } }

		/// <summary>
		/// False before Start.
		/// </summary>
		public bool IsDone { get { return www != null && www.isDone; } }

		public string Error { get { return www != null ? www.error : null; } }

		public float Progress { get { return www != null ? www.progress : 0f; } }

		/// <summary>
		/// No upload progress is reported: the value is 0 until done, then 1.
		/// </summary>
		public float UploadProgress { get { return IsDone ? 1f : 0f; } }

		public int Size
		{
			get
			{
				string length;
				int size;
				// Looked up under the upper-case name; a missing or non-numeric length falls back
				// to the bytes received so far.
				if (ResponseHeaders != null && ResponseHeaders.TryGetValue("CONTENT-LENGTH", out length) && int.TryParse(length, out size))
				{
					return size;
				}
				return BytesDownloaded;
			}
		}

		public int BytesDownloaded { get { return Bytes != null ? Bytes.Length : 0; } }

		public string Text { get { return www != null ? www.text : null; } }

		public byte[] Bytes { get { return www != null ? www.bytes : null; } }

		public Dictionary<string, string> ResponseHeaders { get { return www != null ? www.responseHeaders : null; } }

		// From the status line ("HTTP/1.1 304 Not Modified"); 0 when there is none, as for files.
		public int StatusCode
		{
			get
			{
				string status;
				int code;
				if (ResponseHeaders != null && ResponseHeaders.TryGetValue("STATUS", out status))
				{
					string[] parts = status.Split(' ');
					// A status line whose second word is not a number also gives 0.
					if (parts.Length > 1 && int.TryParse(parts[1], out code))
					{
						return code;
					}
				}
				return 0;
			}
		}

		public void Start(string url)
		{
			Start(url, null, null);
		}

		// With post data the request is a POST, without it a GET.
		public virtual void Start(string url, byte[] postData, Dictionary<string, string> headers)
		{
			Url = url;
			www = new WWW(url, postData, headers);
		}
	}
}
