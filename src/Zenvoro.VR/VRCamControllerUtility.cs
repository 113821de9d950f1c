/*
 * Creates VR camera controllers by SDK name and exposes a lazily created shared instance; when no
 * name is given it looks for a GvrHead under the object, and only "cardboard" yields a controller.
 */
using belmevel.Internal;
using System;
using UnityEngine;
using Zenvoro.Content;

namespace Zenvoro.VR
{
	public class VRCamControllerUtility
	{
		private static IVRCamControllerUtility cachedInstance;
		public static IVRCamControllerUtility SharedInstance {
			get {
				if(cachedInstance == null) {
					cachedInstance = new VRCamControllerUtilityImpl();
				}
				return cachedInstance;
			}
		}
	}

	public class VRCamControllerUtilityImpl : IVRCamControllerUtility
	{
		#region IVRCamControllerUtility implementation
		public IVRCamController CreateVRCamController (string sdk, GameObject vrGO, Camera vrCam)
		{
			if(string.IsNullOrEmpty(sdk)) {
				sdk = AttemptToDetermineVRType(vrGO, vrCam);
			    sdk = sdk ?? string.Empty;
			}
			// Matching ignores case; an unknown name, or a cardboard request with no object,
			// returns null.
			switch(sdk.ToLower()) {
				case "cardboard":
				if(vrGO != null) {
                    return new CardboardVRCamController(vrGO);
				}
                break;
			}
			
			return null;
		}

		private string AttemptToDetermineVRType(GameObject vrGO, Camera vrCam)
		{
			if(vrGO != null) {
				// The true argument makes the search include inactive children.
				GvrHead gvrHead = vrGO.GetComponentInChildren<GvrHead>(true);
				if(gvrHead != null) {
					return "cardboard";
				}
			}
			
			return null;
		}
		#endregion
	}
}
