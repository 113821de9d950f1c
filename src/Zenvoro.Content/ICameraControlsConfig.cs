using UnityEngine;

namespace Zenvoro.Content
{
	/// <summary>
	/// Returning null lets a resolver report that no rotation is available.
	/// </summary>
	public delegate Quaternion? GyroRotationResolver();
	
	/// <summary>
	/// Every value is nullable, so an unset value can be told apart from zero.
	/// </summary>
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
}
