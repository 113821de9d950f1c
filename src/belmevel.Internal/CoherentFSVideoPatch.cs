/*
 * Hides the primary view while any full-screen video plays and shows it again once the last one
 * ends. It listens to content messages only while enabled. "Video" messages from content with a
 * full-screen video interaction add or remove that content's instance ID in currentFSVideoIDs.
 * Scene-unload messages drop the ID passed as the second parameter.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Zenvoro.Content;
using Zenvoro.Content.ARP;

namespace belmevel.Internal
{
	public class CoherentFSVideoPatch : MonoBehaviour
	{
		List<string> currentFSVideoIDs = new List<string>();
		private void OnEnable()
		{
			RegisterListeners();
		}

		private void OnDisable()
		{
			UnregisterListeners();
		}

		private void RegisterListeners()
		{
			// Removing first means re-enabling never subscribes the handler twice.
			UnregisterListeners();
			MessageManager.SharedInstance.ContentMessageReceivedEvent += OnContentMessageReceivedEvent;
		}

		private void UnregisterListeners()
		{
			MessageManager.SharedInstance.ContentMessageReceivedEvent -= OnContentMessageReceivedEvent;
		}

		void OnContentMessageReceivedEvent(object callingObject, string contentName, string categoryName, string methodName, params object[] parameters)
		{
			if (categoryName == "Video")
			{
				OnVideoEvent(callingObject as SceneContent, categoryName, methodName, parameters);
			} 
			else if(categoryName == "SceneController" && methodName == "SceneContentUnloadStarted")
			{
				// The unloaded content's ID is read from parameters[1]. Visibility changes only if
				// that ID was being tracked; dropping the last one shows the view.
				var idObj = (parameters == null || parameters.Length <= 1) ? null : parameters[1];
				if (idObj != null && StopTrackingID(idObj.ToString()))
				{
					ShowCoherent(currentFSVideoIDs.Count == 0);
				}	
			}
		}

		void OnVideoEvent(SceneContent fromContent, string categoryName, string methodName, params object[] parameters)
		{
			if (fromContent == null)
				return;

			var vidInteraction = fromContent.GetFirstSceneContentInteraction<ISceneContentInteraction_Video>();
			if (vidInteraction == null)
				return;

			if (vidInteraction.IsFullScreenVideo == false)
				return;
			
			bool? toState;
			// Started hides the view, Stopped and Finished show it, and any other method name
			// changes nothing.
			switch (methodName)
			{
				case ("Started"):
					toState = false;
					break;
				case ("Stopped"):
					toState = true;
					break;
				case ("Finished"):
					toState = true;
					break;
				default:
					toState = null;
					break;
			}
			if (toState.HasValue)
			{
				if (toState.Value == false)
				{
					StartTrackingID(fromContent.InstanceID);
				} else
				{
					StopTrackingID(fromContent.InstanceID);
				}
				// A stop shows the view only when no other full-screen video remains. With two
				// playing, stopping one keeps it hidden.
				ShowCoherent(toState.Value && currentFSVideoIDs.Count == 0);
			}
		}

		private void ShowCoherent(bool toState)
		{
			ARPCoherentControllerManager.SharedInstance.PrimaryViewVisible = toState;
		}

		bool StartTrackingID(string id)
		{
			if (string.IsNullOrEmpty(id))
				return false;

			if (currentFSVideoIDs.Contains(id))
				return false;
			currentFSVideoIDs.Add(id);
			return true;
		}

		bool StopTrackingID(string id)
		{
			return currentFSVideoIDs.Remove(id);
		}
	}
}
