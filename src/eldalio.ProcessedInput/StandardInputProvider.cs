/*
 * Copies Unity's Input.touches into a new SimpleTouch array, one entry per touch, in Unity's
 * order. fingerId becomes the touch id, and position, delta, delta time, tap count and phase are
 * kept unchanged.
 */
using UnityEngine;

namespace eldalio.ProcessedInput
{
	/// <summary>
	/// Provides the device's touches, as Unity reports them.
	/// </summary>
	public class StandardInputProvider : IInputProvider
	{
		public SimpleTouch[] GetTouches()
		{
			Touch[] touches = Input.touches;
			SimpleTouch[] simpleTouches = new SimpleTouch[touches.Length];
			for (int i = 0; i < touches.Length; i++)
			{
				simpleTouches[i] = new SimpleTouch()
				{
					touchId = touches[i].fingerId,
					touchPos = touches[i].position,
					touchDeltaPos = touches[i].deltaPosition,
					touchDeltaTime = touches[i].deltaTime,
					touchTapCount = touches[i].tapCount,
					touchPhase = touches[i].phase
				};
			}
			return simpleTouches;
		}
	}
}
