using UnityEngine;

namespace eldalio.Modules
{
	/// <summary>
	/// Implementation of <see cref="IBasicModule"/> as a MonoBehaviour
	/// </summary>
	public abstract class BasicModuleBehaviour : MonoBehaviour, IBasicModule
	{
		/// <summary>
		/// Returns <see cref="IBasicModule.ModuleIsActive"/>
		/// </summary>
		public abstract bool ModuleIsActive
		{
			// Abstract so each subclass decides what active means; nothing here ties it to the
			// component's enabled flag.
			get;
		}

		/// <summary>
		/// Sets the module to the active state
		/// </summary>
		public abstract void ActivateModule();

		/// <summary>
		/// Sets the module to the inactive state
		/// </summary>
		public abstract void DeactivateModule();
	}
}
