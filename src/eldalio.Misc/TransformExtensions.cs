using UnityEngine;

namespace eldalio.Misc {
	public static class TransformExtensions {
		/// <summary>
		/// The names of the transform's hierarchy, from its root down to it, joined by '/'.
		/// </summary>
		public static string GetFullHierarchyName(this Transform transform) {
			string name = transform.name;
			// For example, a Hand under Arm under Root gives "Root/Arm/Hand". A name that itself
			// contains '/' cannot be told apart from a level.
			for (Transform parent = transform.parent; parent != null; parent = parent.parent) {
				name = parent.name + "/" + name;
			}
			return name;
		}
	}
}
