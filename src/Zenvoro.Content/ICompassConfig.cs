/*
 * Lists compass settings as nullable values, covering the rotation axis, the heading sources, the
 * gravity vector, the update step, the rate and the offset jump angle.
 */
using UnityEngine;

namespace Zenvoro.Content
{
	public interface ICompassConfig : IComponentConfig
	{
		Vector3? RotationAxis {get;}
		bool? UseTrueHeading {get;}
		bool? UseMagneticHeading {get;}
		bool? UseGravityVector {get;}
		
		float? UpdateStep {get;}
		float? Rate {get;}
		float? OffsetJumpAngle {get;}
	}

}
