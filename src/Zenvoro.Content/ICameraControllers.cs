using UnityEngine;
using Zenvoro.Motion;
using Zenvoro.Misc;

namespace Zenvoro.Content
{
	/// <summary>
	/// Interface for querying and controlling various camera aspects.
	/// </summary>
	public interface ICameraController
	{
	}

	/// <summary>
	/// Interface for querying and controlling the position of the camera.
	/// </summary>
	public interface ICamPositionController : ICameraController
	{
		/// <summary>
		/// Gets or sets the position of the active camera.
		/// </summary>
		/// <value>The position of the camera.</value>
		Vector3 Position { get; set; }
	}

	/// <summary>
	/// Interface for querying current rotation based control.
	/// </summary>
	public interface ICamRotationController : ICameraController
	{
		/// <summary>
		/// Gets the current rotation from the main camera. Setting this value will override the rotation of the camera.
		/// </summary>
		/// <value>The rotation.</value>
		Quaternion Rotation { get; set; }
		
		/// <summary>
		/// Gets the forward direction of the camera. Setting this value will override the rotation of the camera.
		/// </summary>
		/// <value>The forward of the camera.</value>
		Vector3 Forward { get; set; }
		
		/// <summary>
		/// Gets or sets the bearing of the camera, in relation to the compass.
		/// </summary>
		/// <value>The bearing in the current state - between 0 and 360.</value>
		float Bearing { get; set; }
	}
	
	/// <summary>
	/// Interface for camera controls - 
	/// permits camera bias in a selection of ways - as we may roate our reference as well.
	/// </summary>
	public interface ICameraControlsController : ICameraController
	{
		/// <summary>
		/// Gets the control mode of the camera.
		/// </summary>
		/// <value>The control mode.</value>
		CameraControlMode ControlMode { get; }
		
		/// <summary>
		/// Flips the controller to the specified mode, if different to the current control mode.
		/// </summary>
		/// <returns><c>true</c>, if control mode was set, <c>false</c> otherwise.</returns>
		/// <param name="mode">Mode.</param>
		bool SetControlMode(CameraControlMode mode);
		
		/// <summary>
		/// Update the pan delta to induce rotation on the camera. 
		/// Only applicable when in ManualPan mode. 
		/// </summary>
		/// <returns><c>true</c>, if pan delta was updated, <c>false</c> otherwise.</returns>
		/// <param name="delta">Delta.</param>
		/// <param name="finished">If set to <c>true</c> finished.</param>
		bool UpdatePanDelta(Vector2 delta, bool finished = false);
		
		/// <summary>
		/// Finish a pan - this is especially important when using down-delta/up inputs as your input device may not fire with a zero delta, 
		/// which would cause the inertia stuff to bleed into the next pan. By calling UpdatePanDelta with the finished flag as false, you can 
		/// call FinishPan(true) to ensure that we aren't in a partial pan state, as he inertia system won't kick in.
		/// </summary>
		/// <returns><c>true</c>, if pan was finished, <c>false</c> otherwise.</returns>
		/// <param name="instant">If set to <c>true</c> instant.</param>
		bool FinishPan(bool instant = false);

		/// <summary>
		/// The resolver returns a nullable Quaternion, so it can report having no rotation.
		/// </summary>
		void SetGyro(GyroRotationResolver resolver);
	}
}
