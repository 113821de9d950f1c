/*
 * Runs a shutter-camera capture. A request turns on the shutter camera and plays the capture
 * animation. When that animation ends, a flag is set, and the shutter camera's next pre-render
 * reads the screen rectangle into a texture, writes it as a PNG in the temporary cache and raises
 * OnDidSaveScreenShotEvent. The open animation, after an optional delay, then hides the camera and
 * clears the busy flag. Requests made while a capture is running are dropped.
 */
using UnityEngine;
using System;
using System.IO;
using Zenvoro.Rendering;

namespace Zenvoro.Content.ARP
{
	public class ScreenShotBehaviour : MonoBehaviour
	{
		public GameObject ShutterCamGO;
		public AnimSequenceBehaviour AnimSequence;

		public string AnimName_Capture;
		public string AnimName_Hold;
		public string AnimName_Open;
		public float TransitionOutDelay;

		public float AnimSpeed_Capture = 1.0f;
		public float AnimSpeed_Hold = 1.0f;
		public float AnimSpeed_Open = 1.0f;

		public AudioClip Audio_ShutterStart;
		public AudioClip Audio_ShutterClose;

		public event OnDidSaveScreenShot OnDidSaveScreenShotEvent;

				
		/// <summary>
		/// Set when the capture animation ends and cleared after one read, so only the first
		/// shutter-camera pre-render after that captures.
		/// </summary>
		private bool bNeedScreenShot;
		/// <summary>
		/// False from an accepted request until the sequence completes; TakeScreenShotRequest
		/// ignores calls while it is false.
		/// </summary>
		private bool bReady = true;
		private Rect captureRect;
		
		private void Fire_OnDidSaveScreenShotEvent(Texture2D texture, string filePath, string error)
		{
			if (OnDidSaveScreenShotEvent != null)
			{
				OnDidSaveScreenShotEvent.Invoke(texture, filePath, error);
			}
		}

		private void Start()
		{
			RegisterListeners();
		}

		private void OnEnable()
		{
			RegisterListeners();
		}

		private void OnDisable()
		{
			UnregisterListeners();
		}

		private void RegisterListeners()
		{
			// Start and OnEnable both run this, so removing first keeps each handler subscribed
			// only once.
			UnregisterListeners();
			
			transform.FindChild("ShutterCam").gameObject.GetComponent<CameraEventBroadcaster>().OnPreRenderEvent += OnPreRenderShutterCam;
			AnimSequence.AnimationFinishedEvent += OnAnimationFinishedEvent;
		}

		private void UnregisterListeners()
		{
			transform.FindChild("ShutterCam").gameObject.GetComponent<CameraEventBroadcaster>().OnPreRenderEvent -= OnPreRenderShutterCam;
			AnimSequence.AnimationFinishedEvent -= OnAnimationFinishedEvent;
		}


		private void OnPreRenderShutterCam(Camera cam)
		{
			if (bNeedScreenShot)
			{
				Texture2D texture = null;
				string filePath = string.Empty;
				string error = string.Empty;
				// A failure leaves texture null and filePath empty, but the event and the
				// transition still run, so bReady is restored even when capture fails.
				try
				{
					texture = ScreenShotToTexture();
					filePath = SaveTextureToFile(texture);
				}
				catch (Exception e)
				{
					error = e.Message;
				}

				bNeedScreenShot = false;
				Fire_OnDidSaveScreenShotEvent(texture, filePath, error);

				// For example, a delay of 0.5 queues TransitionOut half a second later; zero or a
				// negative value runs it at once.
				if (TransitionOutDelay > 0.0f)
				{
					Invoke("TransitionOut", TransitionOutDelay);
				}
				else
				{
					TransitionOut();
				}
			}
		}

		public void TakeScreenShotRequest()
		{
			// On a 1920x1080 screen this captures Rect(0, 0, 1920, 1080).
			TakeScreenShotRequest(new Rect(0, 0, Screen.width, Screen.height));
		}

		public void TakeScreenShotRequest(Rect screenCaptureRect)
		{
			Debug.Log("!!!!!!!!!!!!!!!OnSaveScreenShotBehaviour " + bNeedScreenShot.ToString());
			if (!bReady) { return; }
	
			bReady = false;

			captureRect = screenCaptureRect;

			ShutterCamGO.SetActive(true);
			AttemptToPlayClip(Audio_ShutterStart);
			AnimSequence.PlayAnim(new AnimPlayInstruction(AnimName_Capture, WrapMode.Once, AnimSpeed_Capture));
		}

		private void OnAnimationFinishedEvent(IAnimSequence sequence, string animName)
		{
			if (animName == AnimName_Capture)
			{
				AttemptToPlayClip(Audio_ShutterClose);
				bNeedScreenShot = true;

				// Without a hold animation, the capture pose stays until TransitionOut plays the
				// open animation.
				if (!string.IsNullOrEmpty(AnimName_Hold))
				{
					sequence.PlayAnim(new AnimPlayInstruction(AnimName_Hold, WrapMode.Loop, AnimSpeed_Hold));
				}
			}
			else if (animName == AnimName_Open)
			{
				OnShutterCamSequenceComplete();
			}
		}

		private void OnShutterCamSequenceComplete()
		{
			ShutterCamGO.SetActive(false);

			bReady = true;
		}

		private Texture2D ScreenShotToTexture()
		{
			int width = (int)captureRect.width;
			int height = (int)captureRect.height;
			Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false);
			// ReadPixels copies from the render target active at this point, which is why this
			// runs inside the pre-render callback; the texture size is the rect size truncated to
			// whole pixels.
			texture.ReadPixels(captureRect, 0, 0);
			texture.Apply(updateMipmaps: false);

			return texture;
		}

		private string SaveTextureToFile(Texture2D texture)
		{
			// Each capture overwrites the same screenshot.png.
			string filePath = string.Format("{0}/screenshot.png", Application.temporaryCachePath);
			byte[] file = texture.EncodeToPNG();
			File.WriteAllBytes(filePath, file);
			
			return filePath;
		}

		private void AttemptToPlayClip(AudioClip clip)
		{
			if (clip != null)
			{
				AudioSource.PlayClipAtPoint(clip, transform.position);
			}
			
		}

		private void TransitionOut()
		{
			// With no open animation the sequence completes immediately.
			if (string.IsNullOrEmpty(AnimName_Open))
			{
				OnShutterCamSequenceComplete();
			}
			else
			{
				AnimSequence.PlayAnim(new AnimPlayInstruction(AnimName_Open, WrapMode.Once, AnimSpeed_Open));
			}
		}
	}
}
