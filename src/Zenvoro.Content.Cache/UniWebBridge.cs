using System.Collections.Generic;

namespace Zenvoro.Content.Cache
{
	/// <summary>
	/// The download bridge for remote URLs (UniWeb's HTTP requests in the original), here on the same engine
	/// download as WWWBridge. UsePost sends a POST even without post data.
	/// </summary>
	public class UniWebBridge : WWWBridge
	{
		public bool UsePost { get; set; }

		public override void Start(string url, byte[] postData, Dictionary<string, string> headers)
		{
			// An empty body makes the request a POST; without UsePost, a null body stays a GET.
			base.Start(url, UsePost && postData == null ? new byte[0] : postData, headers);
		}
	}
}
