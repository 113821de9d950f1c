/*
 * Downloads one URL with Unity's WWW as a stepwise operation and turns the finished response into
 * an object of type T. The steps are overridable: creating the request, validating it, an optional
 * post-processing enumerator and extracting the result. The base class cannot extract anything, so
 * a subclass such as the asset bundle or texture one must override GetDownloadedObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


using eldalio.Operations;

using belmevel;
using belmevel.Internal;


namespace Zenvoro.Content
{
	public class ContentDownloadOp<T> : SimpleOperation<IContentDownloadOp<T>>, IContentDownloadOp<T>
	{
		protected string url;
		protected T downloadedObj;

		public ContentDownloadOp(string urlToLoad)
		{
			url = urlToLoad;
			curOp = DownloadEnumerator();
		}

		public T DownloadedObject
		{
			get { return downloadedObj; }
		}
		public string Url
		{
			get { return url; }
		}

		#region Protected API

		protected virtual IEnumerator DownloadEnumerator()
		{
			WWW www = CreateWWW();
			
			while(!www.isDone)
			{
				// The transfer counts for only the first half of progress; post-processing adds
				// none, and progress jumps to 1 once it ends.
				curProgress = www.progress * 0.5f;
				yield return false;
			}


			string errStr;
			if(!DownloadIsValid(www, out errStr))
			{
				www.Dispose();
				throw new Exception("Failed to download asset at: " + url + "\nError: " + errStr);
			}

			var postProcess = PostProcessEnumerator(www);
			if(postProcess != null)
			{
				while(postProcess.MoveNext())
				{
					yield return false;
				}
				postProcess = null;
			}

			curProgress = 1f;
			// The object is taken before the WWW is disposed; DownloadedObject stays at default(T)
			// until this step.
			downloadedObj = GetDownloadedObject(www);
			www.Dispose();
		}

		protected virtual WWW CreateWWW()
		{
			return new WWW(url);
		}
		protected virtual bool DownloadIsValid(WWW finishedWWW, out string error)
		{
			error = finishedWWW.error;
			return string.IsNullOrEmpty(finishedWWW.error);
		}
		protected virtual IEnumerator PostProcessEnumerator(WWW onFinishedWWW)
		{
			return null;
		}
		protected virtual T GetDownloadedObject(WWW fromWWW)
		{
			throw new Exception("Failed to download, no handler for downloaded file provided: " + fromWWW.url);
		}

		#endregion
	}

	public class AssetBundleDownloadOp : ContentDownloadOp<AssetBundle>
	{
		public AssetBundleDownloadOp(string url)
			:base(url)
		{

		}

		protected override AssetBundle GetDownloadedObject(WWW fromWWW)
		{
			return fromWWW.assetBundle;
		}
	}

	public class Texture2DDownloadOp : ContentDownloadOp<Texture2D>
	{
		public Texture2DDownloadOp(string url)
			:base(url)
		{

		}

		protected override Texture2D GetDownloadedObject(WWW fromWWW)
		{
			return fromWWW.texture;
		}
	}
}
