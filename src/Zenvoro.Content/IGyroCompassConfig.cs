/*
 * Lists nullable gyro compass settings for idle waiting, offset calculation, rates and angle
 * thresholds.
 */
namespace Zenvoro.Content
{
	public interface IGyroCompassConfig : IComponentConfig
	{
		bool? WaitForIdle {get;}
		
		float? CalculateOffsetDuration {get;}
		
		float? OffsetRate {get;}
		float? OffsetJumpAngle {get;}
		
		float? IdleAngleThreshold {get;}
	}

}
