/*
 * Downloads the text at a URL as a stepped operation and stores it in ResponseText on success. It
 * uses a web bridge from an optional factory, or a default WWWBridge otherwise. Progress comes
 * from the bridge while it runs, and errors are raised as exceptions from the iterator.
 */
using System;
using Zenvoro.Content.Cache;

namespace belmevel.Internal
{
	public class TextRequestOp : eldalio.Operations.SimpleOperation<ITextRequestOp>, ITextRequestOp
	{
		public string URL { get; private set; }

		public string ResponseText { get; private set; }

		public TextRequestOp(string url, Func<string, IDownloadCacheWebBridge> webFactoryFunc = null)
		{
			URL = url;

			// Validation and the request itself are deferred until the iterator is first stepped.
			curOp = RequestTextLogic(webFactoryFunc);
		}

		private System.Collections.IEnumerator RequestTextLogic(Func<string, IDownloadCacheWebBridge> webFactoryFunc = null)
		{
			// first, download text
			if (string.IsNullOrEmpty(URL))
			{
				throw new Exception("No URL provided");
			}

			IDownloadCacheWebBridge www = webFactoryFunc != null ? webFactoryFunc(URL) : new Zenvoro.Content.Cache.WWWBridge();
			if (www == null)
			{
				throw new Exception("Failed to generate downloader");
			}
			// A factory may hand back a bridge that has already started, so Start is called only
			// when needed.
			if (!www.Started)
			{
				www.Start(URL);
			}
			while (!www.IsDone)
			{
				curProgress = www.Progress;
				yield return false;
			}
			if (!string.IsNullOrEmpty(www.Error))
			{
				// The URL is included in the message so failures can be traced to a specific
				// request.
				throw new Exception("Failed to download text at '" + URL + "'\nError: " + www.Error);
			}

			// grab text
			string responseTxt = string.Empty;
			try
			{
				responseTxt = www.Text;
			}
			catch (Exception ex)
			{
				// Reading Text can throw after a download that otherwise succeeded, so the failure
				// is wrapped and the cause kept as the inner exception.
				throw new Exception("Failed to get text out of download. Check inner exception for more details", ex);
			}
			// ResponseText stays null until this point, so it stays null whenever any earlier step
			// throws.
			ResponseText = responseTxt;
		}
	}
}
