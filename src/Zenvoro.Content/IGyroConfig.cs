/*
 * Lists nullable gyro settings for rotation scope, rate and its units, and whether the initial
 * rotation is kept.
 */
using UnityEngine;

namespace Zenvoro.Content
{
	public interface IGyroConfig : IComponentConfig
	{
		bool? WorldRotation {get;}
		bool? BearingOnly {get;}
		
		float? Rate {get;}
		bool? RateIsDegrees {get;}
		
		bool? RespectInitialRotation {get;}
	}

}
