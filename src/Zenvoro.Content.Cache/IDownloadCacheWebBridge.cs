/*
 * Wraps one web request so the download cache can start it, with an optional body and headers, and
 * then poll its progress, status and response.
 */
namespace Zenvoro.Content.Cache {
	/// <summary>
	/// Picks a request wrapper for a given URL.
	/// </summary>
	public delegate IDownloadCacheWebBridge WWWBridgeResolver(string url);

	public interface IDownloadCacheWebBridge {
	  string Url { get; }
	
	  bool Started { get; }
	
	  bool IsDone { get; }
	
	  string Error { get; }
	
	  float Progress { get; }
	
	  float UploadProgress { get; }
	
	  int Size { get; }
	
	  int BytesDownloaded { get; }
	
	  string Text { get; }
	
	  byte[] Bytes { get; }

	  System.Collections.Generic.Dictionary<string, string> ResponseHeaders { get; }
	
	  int StatusCode { get; }
	
	  void Start(string url);

	  void Start(string url, byte[] postData, System.Collections.Generic.Dictionary<string, string> headers);
	}
}
