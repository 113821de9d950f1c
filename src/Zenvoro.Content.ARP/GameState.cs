/*
 * Bindable holder for the viewer's bearing and trigger; Reset puts them back to zero and null.
 */
using UnityEngine;
using Coherent.UI.Mobile.Binding;

namespace Zenvoro.Content.ARP
{
	[CoherentType(PropertyBindingFlags.All)]
	public struct GameState
	{
		public float Viewer_Bearing;
		public string Viewer_Trigger;

		public void Reset ()
		{
			Viewer_Bearing = 0f;
			Viewer_Trigger = null;
		}


	}
}
