using UnityEngine;

namespace Zenvoro.Content
{
	public delegate Quaternion? GyroRotationResolver();
	
	public interface ICameraControlsConfig : IComponentConfig
	{
		CameraControlMode? DefaultControlMode{get;}
		
		float? ManualRotationPanRateX{get;}
		float? ManualRotationPanRateY{get;}
		
		float? ManualRotationMinYAngle{get;}
		float? ManualRotationMaxYAngle{get;}
		
		float? ManualRotationInertiaRate{get;}
	}
	
	public enum CameraControlMode
	{
		None,
		Gyro, //full yaw, pitch, roll
		ManualRotation, // Horizontal, Vertical pan based on pan rate
		MatchTransform //match a given target transform
	}
	
	public interface ICameraControlsController : ICameraController
	{
		CameraControlMode ControlMode{get;}
		
		bool SetControlMode(CameraControlMode mode);
		
		bool UpdatePanDelta(Vector2 delta, bool finished);
		
		bool FinishPan(bool instant);

		void SetGyro(GyroRotationResolver resolver);
		
	}
	
	
	public interface ICamPositionController : ICameraController
	{
		Vector3 Position {get;set;}
	}
		
	public interface ICamRotationController : ICameraController
	{
		Quaternion Rotation {get;set;}
		Vector3 Forward {get;set;}
		float Bearing {get;set;}
	}
}
