using UnityEngine;

namespace eldalio.ProcessedInput
{
	/// <summary>
	/// A touch as an input provider reports it for one frame, before it is processed.
	/// </summary>
	public struct SimpleTouch
	{
		public int touchId;
		public Vector2 touchPos;
		public Vector2 touchDeltaPos;
		public float touchDeltaTime;
		public int touchTapCount;
		public TouchPhase touchPhase;
	}
}
