/*
 * Finds a splash image for the current platform and loads it into a Texture2D, rotating it when
 * the locator reports a quarter or half turn. GenerateSplashTex and GetSplashPath share
 * LocateSplash, which picks a locator by Application.platform. On Android the image is copied once
 * from streaming assets into the temporary cache. An empty path means no splash, and
 * GenerateSplashTex then returns null.
 */
using UnityEngine;

using System;
using System.IO;
using System.Linq;


namespace Brilarex.Utils
{
	public class SplashHelper
	{
		/// <summary>
		/// Set before the first copy attempt, so Android copies at most once per process, even when
		/// the copy fails; later calls only check whether the cached file exists.
		/// </summary>
		private static bool attemptedSplashCopy = false;
		
		public static Texture2D GenerateSplashTex()
		{
			Texture2D texture = null;
			int requiredRotation;
			string path = LocateSplash(out requiredRotation);
			if (!string.IsNullOrEmpty(path) && File.Exists(path))
			{
				try
				{
					byte[] bytes = File.ReadAllBytes(path);
					
					// The size given here is not kept, because LoadImage resizes the texture to
					// the decoded image.
					texture = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);
					texture.LoadImage(bytes);
					if (requiredRotation != 0)
					{
						Color32[] outArray = null;
						if (requiredRotation == 180)
						{
							outArray = texture.GetPixels32().Reverse().ToArray();
						}
						else if (requiredRotation == 90 ||
								 requiredRotation == 270)
						{
							Color32[] inArray = texture.GetPixels32();
							outArray = new Color32[inArray.Length];
							
							int pxWidth = texture.width;
							int pxHeight = texture.height;
							for (int y = 0;y < pxHeight;++y)
							{
								for (int x = 0;x < pxWidth;++x)
								{
									int indexIn     = y * pxWidth + x;
									int indexOut    = 0;
									if (requiredRotation == 90)
									{
										// For a 4x2 image, pixel x=1,y=0 (index 1) goes to
										// 1*2+(2-1-0)=3 at 90, which is x=1,y=1 in the new 2-wide
										// texture; at 270 it goes to (4-1-1)*2+0=4, which is
										// x=0,y=2.
										indexOut = x * pxHeight + (pxHeight - 1 - y);
									}
									else
									{
										indexOut = ((pxWidth - 1) - x) * pxHeight + y;
									}
									outArray[indexOut] = inArray[indexIn];
								}
							}
							
							// Quarter turns swap width and height, so a new texture is made; the
							// 180 case reuses the loaded one.
							texture = new Texture2D(texture.height, texture.width);
							texture.wrapMode = TextureWrapMode.Clamp;
						}
						if (outArray != null)
						{
							texture.SetPixels32(outArray);
							texture.Apply();
						}
					}
				}
				catch (Exception ex)
				{
					texture = null;
					Debug.LogError("SplashHelper.GenerateSplashTex(): Failed to gen tex: " + ex.Message);
				}
			}

			return texture;
		}
	    
		public static string GetSplashPath()
		{
			int requiredRotation;
			return LocateSplash(out requiredRotation);
	    }
	    
		private static string LocateSplash(out int requiredRotation)
		{
			requiredRotation = 0;
			
			switch (Application.platform)
			{
				case RuntimePlatform.WindowsEditor:
				case RuntimePlatform.OSXEditor:
					return LocateSplash_Editor();

				case RuntimePlatform.IPhonePlayer:
					return LocateSplash_iOS(out requiredRotation);

				case RuntimePlatform.Android:
					return LocateSplash_Android();
			}
			
			// Other platforms throw here, and GenerateSplashTex calls this outside its try block,
			// so the exception reaches its caller.
			throw new NotImplementedException("SplashHelper.LocateSplash: cannot currently handle splashes for: " + Application.platform);
		}
		
	    private static string LocateSplash_iOS(out int requiredRotation)
		{
			requiredRotation = 0;

			return string.Empty;
		}
		
		private static string LocateSplash_Android()
		{
			string outputPath = Application.temporaryCachePath + "/splash/android_splash.png";
			if (!attemptedSplashCopy)
			{
				attemptedSplashCopy = true;
				
				// Waits by spinning on the calling thread for at most 2 seconds of real time; a
				// request that is still unfinished then counts as a failure.
				float failCopyTime = Time.realtimeSinceStartup + 2.0f;
				string srcPath = Application.streamingAssetsPath + "/bin/Data/splash.png";
				var copyRequest = new WWW(srcPath);
				do 	{} while (!copyRequest.isDone && Time.realtimeSinceStartup < failCopyTime);
				
				if (!copyRequest.isDone || !string.IsNullOrEmpty(copyRequest.error))
				{
					Debug.LogWarning("Failed to find splash at '" + srcPath + "'" + 
									 (!string.IsNullOrEmpty(copyRequest.error) ? ": " + copyRequest.error : string.Empty));
					return string.Empty;
				}
				
				try
				{
					Directory.CreateDirectory(Path.GetDirectoryName(outputPath));
					File.WriteAllBytes(outputPath, copyRequest.bytes);
				}
				catch (Exception ex)
				{
					Debug.LogWarning("Failed to copy splash at '" + srcPath + "' to '" + outputPath + "':\n" + ex.Message);
					return string.Empty;
				}
			}
			
			if (!File.Exists(outputPath))
			{
				return string.Empty;
			}
			return outputPath;
		}
		
		private static string LocateSplash_Editor()
		{
			return string.Empty;
	    }
	    
	    private static int GCD(int a, int b)
	    {
			while( a != 0 && b != 0 )
			{
				if( a > b ) a -= b; else b -= a;
			}

			return a == 0 ? b : a;
		}
		
		private static bool FileExists(string filename, string inDirectory)
		{
			if (string.IsNullOrEmpty(filename))
			{
				return false;
			}
			if (!File.Exists(Path.Combine(inDirectory, filename)))
			{
				return false;
			}
			return true;
		}
	}
}
