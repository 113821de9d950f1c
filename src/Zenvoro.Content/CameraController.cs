using UnityEngine;
using Zenvoro.Motion;

namespace Zenvoro.Content
{
	public class CameraController : MonoBehaviour, ICamRotationController, ICameraController, ICameraControlsController
	{
		public Camera RelevantCamera;
		public Transform MatchTransform;

		public float InputCfg_PanRateX = 0.5f;
		public float InputCfg_PanRateY = 0.5f;
		public float InputCfg_MinYAngle = 30f;
		public float InputCfg_MaxYAngle = 150f;
		public float InputCfg_InertiaRate = 10f;
		public bool GyroRespectPreviousBearing = true;

		public CameraControlMode InitialMode;

		#region Ivars

		private GyroRotationResolver gyroResolver;

		private bool isPanning;
		private Vector2 panDelta = new Vector2(0, 0);
		private Quaternion? gyroBrngOffset;

		#endregion
		#region ICameraController implementation

		public CameraControlMode ControlMode { get; private set; }
		private Transform rotationAnchor {
			get { return RelevantCamera == null ? null : RelevantCamera.transform; }
		}
		public Quaternion Rotation { 
			get {
				Transform rotAnchor = rotationAnchor;
				return rotAnchor == null ? Quaternion.identity : rotAnchor.rotation;
			} 
			set {
				Transform rotAnchor = rotationAnchor;
				if(rotAnchor != null) {
					rotAnchor.rotation = value;
				}
			}
		}
		public Vector3 Forward { 
			get { return Rotation * Vector3.forward; } 
			set { Rotation = Quaternion.LookRotation(value); }
		}
		public float Bearing
		{
			get { return Rotation.eulerAngles.y; } 
			set { Rotation = Quaternion.Euler(new Vector3(0, value, 0)); }
		}
		#endregion


		#region Event Handling
		
		void Update()
		{
			// If we have no camera to control - then how can we move it? We can't!
			if(RelevantCamera == null) {
				return;
			}
			
			Quaternion? calculatedRot;
			switch(ControlMode) {
			case CameraControlMode.None:
				calculatedRot = null;
				break;
			case CameraControlMode.Gyro:
				calculatedRot = CalculateRotationFromGyro();
				break;
			case CameraControlMode.ManualRotation:
				calculatedRot = CalculateRotationFromPanDelta();
				break;
			case CameraControlMode.MatchTransform:
				calculatedRot = CalculateRotationFromMatchTransform();
				break;
			default:
				calculatedRot = null;
				break;
			}
			
			// Null leaves the camera where it is.
			if(calculatedRot != null) {
				RelevantCamera.transform.rotation = calculatedRot.Value;
			}
		}
		
		void Awake()
		{
			if(RelevantCamera == null) {
				RelevantCamera = GetComponent<Camera>();
			}
			
			if(RelevantCamera == null) {
				Debug.LogWarning("Unable to find a camera to affect.");
			}
			ResetCameraController();
		}
		
		void OnEnable()
		{
			RegisterListeners();
		}

		void OnDisable()
		{
			UnregisterListeners();
		}
		
		#endregion
		
		#region API
		
		/// <summary>
		/// Resets the camera controller to its initial values, based on the InitialMode value.
		/// </summary>
		private void ResetCameraController()
		{
			SetControlMode(InitialMode);
		}
		
		/// <summary>
		/// Flips the controller to the specified mode, if different to the current control mode.
		/// </summary>
		/// <returns><c>true</c>, if control mode was set, <c>false</c> otherwise.</returns>
		/// <param name="mode">Mode.</param>
		public bool SetControlMode(CameraControlMode mode)
		{
			// Same mode does nothing, so the gyro offset is not rebased. An InitialMode equal to
			// the property's default skips all setup.
			if(ControlMode == mode) {
				return false;
			}	

			if(mode == CameraControlMode.Gyro) {
				if(gyroResolver == null) {
					GyroBridge gyro = new GyroBridge();
					gyro.Enabled = true;
					gyroResolver = () => gyro.Rotation;
				}

				// Cleared on every entry to gyro mode. When the resolver has no reading, raw gyro
				// rotation is used.
				gyroBrngOffset = null;
				if(GyroRespectPreviousBearing) {
					Quaternion? gyroRot = gyroResolver();
					if(gyroRot.HasValue) {
						float prevBearing = Bearing;
						float bearing = gyroRot.Value.eulerAngles.y;
						
						// Yaw offset that keeps the current heading. With a bearing of 90 and a
						// gyro bearing of 30 it adds 60.
						gyroBrngOffset = Quaternion.Euler(new Vector3(0, prevBearing - bearing, 0));
					}
				}
				
			} else if(mode == CameraControlMode.ManualRotation) {
				isPanning = false;
				panDelta = Vector2.zero;
				
			} else if(mode == CameraControlMode.MatchTransform) {
				
			}
			
			ControlMode = mode;
			return true;
		}
		
		/// <summary>
		/// Set the Gyro Rotation Resolver binding to be used when in SensorRotation mode.
		/// </summary>
		/// <param name="resolver">Resolver.</param>
		public void SetGyro(GyroRotationResolver resolver)
		{
			gyroResolver = resolver;
		}
		
		/// <summary>
		/// Update the pan delta to induce rotation on the camera.
		/// Only applicable when in ManualPan mode.
		/// </summary>
		/// <returns><c>true</c>, if pan delta was updated, <c>false</c> otherwise.</returns>
		/// <param name="delta">Delta.</param>
		/// <param name="finished">If set to <c>true</c> finished.</param>
		public bool UpdatePanDelta(Vector2 delta, bool finished = false)
		{
			if(ControlMode != CameraControlMode.ManualRotation) {
				return false;
			}
			// The delta is not used up. The same amount is applied every frame until replaced or
			// decayed.
			panDelta = delta;
			isPanning = true;
			if(finished) {
				// Not instant, so the last delta keeps coasting through inertia.
				FinishPan(false);
			}
			return true;
		}
		
		/// <summary>
		/// Finish a pan - this is especially important when using down-delta/up inputs as your input device may not fire with a zero delta,
		/// which would cause the inertia stuff to bleed into the next pan. By calling UpdatePanDelta with the finished flag as false, you can 
		/// call FinishPan(true) to ensure that we aren't in a partial pan state, as he inertia system won't kick in.
		/// </summary>
		/// <returns><c>true</c>, if pan was finished, <c>false</c> otherwise.</returns>
		/// <param name="instant">If set to <c>true</c> instant.</param>
		public bool FinishPan(bool instant = false)
		{
			if(ControlMode != CameraControlMode.ManualRotation) {
				return false;
			}

			isPanning = false;

			if(instant) {
				panDelta = Vector2.zero;
			}
			return true;
		}
		
		#endregion
		
		#region Rotation Calculations
		
		private Quaternion? CalculateRotationFromGyro()
		{
			if(gyroResolver != null) {
				Quaternion? gyroRot = gyroResolver();
				if(gyroRot != null && gyroBrngOffset != null) {
					gyroRot = gyroBrngOffset.Value * gyroRot.Value;
				}
				return gyroRot;
			}
			return null;
		}
		
		private Quaternion? CalculateRotationFromMatchTransform()
		{
			if(MatchTransform != null) {
				return MatchTransform.rotation;
			}
			return null;
		}
		
		private Quaternion? CalculateRotationFromPanDelta()
		{
			if(!isPanning) {
				if(InputCfg_InertiaRate > 0) {
					// Once released, the delta decays each frame. At 60 fps and rate 10 about a
					// sixth of the remaining delta is removed per frame. A rate of zero or less
					// stops at once.
					panDelta = Vector2.Lerp(panDelta, Vector2.zero, Time.deltaTime * InputCfg_InertiaRate);
				} else {
					panDelta = Vector2.zero;
				}
			}

			if(RelevantCamera != null) {
				if(panDelta.x != 0f || panDelta.y != 0f) {
					const float maxAngle = 90f;
					// Limits come in as angles from straight up and are shifted to pitch from the
					// horizon. With 30 and 150 this allows -60 to 60.
					float yMinAngle = InputCfg_MinYAngle - maxAngle;
					float yMaxAngle = InputCfg_MaxYAngle - maxAngle;

					float panAngleX = panDelta.x * InputCfg_PanRateX;
					float panAngleY = panDelta.y * InputCfg_PanRateY;
					
					Quaternion refForward = RelevantCamera.transform.rotation;
					// Rebuilding from the forward vector with world up drops any roll, so yaw and
					// pitch below work on a level camera.
					refForward = Quaternion.LookRotation(refForward * Vector3.forward, Vector3.up);

					// Yaw is pre-multiplied so it turns about world up. The pitch below is
					// post-multiplied so it tilts about the camera's own x axis.
					Quaternion finalRot = Quaternion.Euler(0, panAngleX, 0) * refForward;
					// Euler x comes back in 0..360. Mapping it to -180..180 makes looking up
					// negative so it compares with the limits.
					float x = finalRot.eulerAngles.x;
					if(x > 180) {
						x -= 360;
					}
					
					if(panAngleY > 0) {
						// Shrinks the step so pitch stops at the limit. At x=50, step 20, max 60
						// the step becomes 10. If already past the limit the step becomes 0 rather
						// than pulling back.
						float xDelta = (x + panAngleY) - yMaxAngle;
						if(xDelta > 0) {
							panAngleY -= xDelta;
							if(panAngleY < 0) {
								panAngleY = 0;
							}
						}
						
					} else if(panAngleY < 0) {
						float xDelta = (x + panAngleY) - yMinAngle;
						if(xDelta < 0) {
							panAngleY -= xDelta;
							if(panAngleY > 0) {
								panAngleY = 0;
							}
						}
					}
					
					if(panAngleY != 0) {
						Quaternion pitchOffset = Quaternion.Euler(panAngleY, 0, 0);
						finalRot *= pitchOffset;
					}

					return finalRot;
				}
			}
			return null;
		}
		
		#endregion
		
		#region Listener Handling
		
		private void RegisterListeners()
		{
			// Clearing first avoids registering twice on repeated enables.
			UnregisterListeners();
		}
		
		private void UnregisterListeners()
		{
		}
		
		#endregion
	}
}
