using UnityEngine;

namespace eldalio.DIGUI {
	/// <summary>
	/// Places an item of the given dimensions in a container: RelativeRect is the area, as fractions of the
	/// container (its position is where the item's pivot goes). With RatioBehaviour AspectFill (the only one
	/// asked for) the item keeps its aspect and fills the area; otherwise it is stretched to it.
	/// </summary>
	public class Alignment {
		public Vector2 Dimensions;
		public Vector2 Pivot;
		public RatioType RatioBehaviour;
		public Rect RelativeRect;

		public Rect GetCalculatedRect(Rect container) {
			float areaWidth = RelativeRect.width * container.width;
			float areaHeight = RelativeRect.height * container.height;
			// A zero in Dimensions divides by zero here and gives an infinite or NaN size.
			float scaleX = areaWidth / Dimensions.x;
			float scaleY = areaHeight / Dimensions.y;

			if (RatioBehaviour == RatioType.AspectFill) {
				// AspectFill takes the larger scale so the item covers the whole area and
				// overflows on one axis. For example, a 200x100 area and a 100x100 item give
				// scales 2 and 1, so both become 2 and the item is 200x200.
				scaleX = scaleY = Mathf.Max(scaleX, scaleY);
			}

			float width = Dimensions.x * scaleX;
			float height = Dimensions.y * scaleY;
			float pivotX = container.x + RelativeRect.x * container.width;
			float pivotY = container.y + RelativeRect.y * container.height;
			// Pivot is a fraction of the item's own size, so (0.5, 0.5) centres the item on the
			// area's position.
			return new Rect(pivotX - Pivot.x * width, pivotY - Pivot.y * height, width, height);
		}
	}
}
