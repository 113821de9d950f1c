/*
 * Adjusts touch positions. InvertedXY (3) equals InvertedX (1) plus InvertedY (2).
 */
using UnityEngine;

namespace eldalio.ProcessedInput {
	public enum InputProcessingBehaviourType {
	  None = 0,
	  InvertedX = 1,
	  InvertedY = 2,
	  InvertedXY = 3
	}

	public interface IInputModifier {
	  Vector2 ModifyTouch(Vector2 toParse);
	}
}
