/*
 * Exposes a primary camera, indexed access to further cameras, a settable anchor transform and
 * controller lookup by type.
 */
using UnityEngine;

namespace Zenvoro.Content
{
	public interface ICameraBridge
	{
		Camera Cam {get;}
		int CamCount {get;}
		
		Transform Anchor {get;set;}

		Camera GetCamera(int atIndex);
		void Destroy();
		
		TController GetController<TController>() where TController : class, ICameraController;
	}
}
