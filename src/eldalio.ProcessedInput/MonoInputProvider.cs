using UnityEngine;

namespace eldalio.ProcessedInput
{
	/// <summary>
	/// An input provider as a component; while one is active in the scene, the InputController reads its touches.
	/// </summary>
	public abstract class MonoInputProvider : MonoBehaviour, IInputProvider
	{
		/// <summary>
		/// Read each time the controller calculates, while this component is active and enabled and
		/// no provider has been set.
		/// </summary>
		public abstract SimpleTouch[] GetTouches();
	}
}
