/*
 * Handles "System" interaction requests from MessageManager while the component is enabled. Only
 * "UnloadUnusedResources" acts, by calling Resources.UnloadUnusedAssets; every other method name
 * is ignored.
 */
using System;
using UnityEngine;
using belmevel.Internal;

namespace belmevel.Internal
{
	public class SystemMessageHandlerBehaviour : MonoBehaviour {
		#region Behaviour Overrides
		
		private void OnEnable()
		{
			RegisterListeners();
		}
		
		private void OnDisable()
		{
			UnregisterListeners();
		}
		
		#endregion
		
		
		#region Helper methods
		
		private void RegisterListeners()
		{
			MessageManager.SharedInstance.InteractionRequestReceivedEvent += OnInteractionRequestReceivedEvent;
		}
		
		private void UnregisterListeners()
		{
			MessageManager.SharedInstance.InteractionRequestReceivedEvent -= OnInteractionRequestReceivedEvent;
		}
		
		private void OnInteractionRequestReceivedEvent(System.Object callingObject, string contentName, string categoryName, string methodName, System.Object[] parameters)
		{
			if(categoryName == "System") {
				switch(methodName) {
				case "UnloadUnusedResources":
					// The AsyncOperation this returns is not kept, so the unload finishes in the
					// background without any completion notice.
					Resources.UnloadUnusedAssets();
					break;
				}
			}
		}
		
		#endregion
	}
}
