using System;
using UnityEngine;
using Vuforia;

namespace Zenvoro.AR.QCAR
{
	/// <summary>
	/// Starts Vuforia (QCAR) on an AR camera, reports how its initialisation ends, and turns it on and off.
	/// </summary>
	public static class QCARHelper
	{
		private static VuforiaBehaviour vuforia;
		/// <summary>
		/// Kept so that a later call to AttemptToInitialise is told about an earlier failure. It is
		/// cleared when Vuforia starts or is destroyed.
		/// </summary>
		private static VuforiaUnity.InitError? lastInitError;

		/// <summary>
		/// Raised when Vuforia's initialisation fails.
		/// </summary>
		public static event Action<VuforiaUnity.InitError> InitializationError;

		/// <summary>
		/// The licence key Vuforia initialises with.
		/// </summary>
		public static string ApiKey { get; set; }

		/// <summary>
		/// Whether Vuforia has initialised and started.
		/// </summary>
		public static bool Initialized { get; private set; }

		/// <summary>
		/// The camera Vuforia renders through; null until initialisation is attempted.
		/// </summary>
		public static Camera ARCam
		{
			get { return vuforia == null ? null : vuforia.gameObject.GetComponentInChildren<Camera>(true); }
		}

		/// <summary>
		/// Starts Vuforia's initialisation on the AR camera, making the camera if there is none.
		/// A failed initialisation is reported again to whoever attempts it next.
		/// </summary>
		public static void AttemptToInitialise()
		{
			if (vuforia == null)
			{
				// The key is written into the configuration before the VuforiaBehaviour exists.
				VuforiaConfiguration.Instance.Vuforia.LicenseKey = ApiKey;

				GameObject arCamera = new GameObject("ARCamera");
				GameObject cam = new GameObject("Camera");
				cam.AddComponent<Camera>();
				// The camera is a child object; ARCam finds it with GetComponentInChildren,
				// including inactive children.
				cam.transform.parent = arCamera.transform;
				vuforia = arCamera.AddComponent<VuforiaBehaviour>();
				vuforia.RegisterVuforiaInitErrorCallback(OnVuforiaInitError);
				vuforia.RegisterVuforiaStartedCallback(OnVuforiaStarted);
			}
			else if (lastInitError != null)
			{
				// Repeats the error only after a failed attempt. While initialising or after
				// starting, repeat calls do nothing.
				OnVuforiaInitError(lastInitError.Value);
			}
		}

		/// <summary>
		/// Turns Vuforia's camera and tracking on or off.
		/// </summary>
		public static void SetState(bool toState)
		{
			if (vuforia != null)
			{
				// Disabling keeps the camera and leaves Initialized unchanged.
				vuforia.enabled = toState;
			}
		}

		[Obsolete("Destroys the AR camera; Vuforia has to initialise again afterwards. Prefer SetState(false).")]
		public static void AttemptToDestroy()
		{
			if (vuforia != null)
			{
				vuforia.UnregisterVuforiaInitErrorCallback(OnVuforiaInitError);
				vuforia.UnregisterVuforiaStartedCallback(OnVuforiaStarted);
				UnityEngine.Object.Destroy(vuforia.gameObject);
			}
			// Cleared even when there was no camera, so the next attempt starts from scratch.
			vuforia = null;
			lastInitError = null;
			Initialized = false;
		}

		private static void OnVuforiaInitError(VuforiaUnity.InitError error)
		{
			lastInitError = error;
			if (InitializationError != null)
			{
				InitializationError(error);
			}
		}

		private static void OnVuforiaStarted()
		{
			lastInitError = null;
			Initialized = true;
		}
	}
}
