/*
 * Lazily supplies one sharing service. On Android it calls static methods of the Java class
 * "SharerBridge" through JNI. On other platforms it only logs what would have been shared.
 * DestroySharedInstance just drops the cached reference, and the next read creates a new sharer.
 */
using UnityEngine;
using System;


namespace Brilarex.Utils
{
	public class SharerBridgeManager
	{
		public SharerBridgeManager ()
		{
		}

		#region Singleton look-ups


		static ISharer cachedInstance;

		public static ISharer SharedInstance 
		{
			get
			{
				if( cachedInstance == null )
				{
					cachedInstance = Application.platform != RuntimePlatform.Android ? new MockSharer() : new AndroidSharer();
				}


				return cachedInstance;
			}
		}

		public static void DestroySharedInstance()
		{
			if( cachedInstance != null )
			{
				cachedInstance = null;
			}
		}
		#endregion

		class AndroidSharer : ISharer
		{
			public AndroidSharer ()
			{
			}






			#region ISharer implementation

			public void Share (string msg)
			{
				// Each Java call is skipped when running inside the editor. Elsewhere, a failure
				// to find or call the class is logged rather than thrown to the caller.
				if (Application.isEditor) {
					return;
				}

				try {
					// The using block disposes the class handle after the call, so every share
					// looks the Java class up again.
					using (AndroidJavaClass jc = new AndroidJavaClass ("SharerBridge")) {
						jc.CallStatic ("attemptToShareMessage", msg);
					}
				} catch (Exception err) {
					Debug.Log ("AndroidSharer.Share: Failed to invoke: " + err.Message);
				}
			}

			public void Share (string msg, string url, string photoPath)
			{
				if (Application.isEditor) {
					return;
				}

				try {
					using (AndroidJavaClass jc = new AndroidJavaClass ("SharerBridge")) {
						// The Java method takes the photo path before the url, the reverse of this
						// method's parameter order.
						jc.CallStatic ("attemptToShare", msg, photoPath, url);
					}
				} catch (Exception err) {
					Debug.Log ("AndroidSharer.Share: Failed to invoke: " + err.Message);
				}
			}


			public void ShareUrl (string msg, string url)
			{
				if (Application.isEditor) {
					return;
				}

				try {
					using (AndroidJavaClass jc = new AndroidJavaClass ("SharerBridge")) {
						jc.CallStatic ("attemptToShareURL", msg, url);
					}
				} catch (Exception err) {
					Debug.Log ("AndroidSharer.ShareUrl: Failed to invoke: " + err.Message);
				}
			}

			public void ShareImage (string msg, string photoPath)
			{
				if (Application.isEditor) {
					return;
				}

				try {
					using (AndroidJavaClass jc = new AndroidJavaClass ("SharerBridge")) {
						jc.CallStatic ("attemptToShareImage", msg, photoPath);
					}
				} catch (Exception err) {
					Debug.Log ("AndroidSharer.ShareImage: Failed to invoke: " + err.Message);
				}
			}


			#endregion
		}

		/// <summary>
		/// Logs each request with its arguments in quotes. For example, Share("hi") writes Share:
		/// 'hi'.
		/// </summary>
		class MockSharer : ISharer
		{
			public MockSharer ()
			{
			}




			#region ISharer implementation

			public void Share (string msg)
			{
				Debug.Log( "Share: '" + msg + "'" );
			}

			public void Share (string msg, string url, string photoPath)
			{
				Debug.Log( "Share: '" + msg + "': '" + url + "': '" + photoPath + "'" );
			}

			public void ShareUrl (string msg, string url)
			{
				Debug.Log( "ShareUrl: '" + msg + "': '" + url + "'" );
			}

			public void ShareImage (string msg, string photoPath)
			{
				Debug.Log( "ShareImage: '" + msg + "': '" + photoPath + "'" );
			}

			#endregion
		}
	}
}
