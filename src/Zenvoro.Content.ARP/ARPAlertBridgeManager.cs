/*
 * Created on the first SharedInstance or InitSharedInstance call. Construction makes a hidden
 * GameObject with a SystemDialogBehaviour, hands it to the dialog bridge as its receiver, and
 * subscribes to the page controller's dialog requests; that subscription also creates the
 * controller's instance. Each open stores its callback under the dialog's tag. When the receiver
 * reports a dismissal, OnAlertDismissed looks up and consumes that tag's callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Brilarex.Utils;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// The app's and the page's system dialogs, over the device's dialog bridge (SystemDialogBridgeManager):
	/// each dialog's callback gets the tag and the label of the button that closed it, and the page's dialogs
	/// are answered to the page (NotifySystemAlertResponse).
	/// </summary>
	public class ARPAlertBridgeManager : IARPAlertBridge
	{
		static ARPAlertBridgeManager cachedInstance;

		public static IARPAlertBridge SharedInstance
		{
			get
			{
				InitSharedInstance();
				return cachedInstance;
			}
		}

		public static void InitSharedInstance()
		{
			if (cachedInstance == null)
			{
				cachedInstance = new ARPAlertBridgeManager();
			}
		}

		private readonly Dictionary<int, ARPAlertDismissedDelegate> callbacks = new Dictionary<int, ARPAlertDismissedDelegate>();

		private ARPAlertBridgeManager()
		{
			GameObject go = new GameObject("ARPAlertMsgReceiver", new Type[] { typeof(SystemDialogBehaviour) });
			// HideAndDontSave keeps the receiver out of the hierarchy and out of saved scenes.
			go.hideFlags = HideFlags.HideAndDontSave;

			SystemDialogBehaviour receiver = go.GetComponent<SystemDialogBehaviour>();
			receiver.AlertDismissedEvent += OnAlertDismissed;
			SystemDialogBridgeManager.SharedInstance.SetMsgReceiver(receiver);

			IARPCoherentController page = ARPCoherentControllerManager.SharedInstance;
			page.SystemAlertRequestEvent += OnSystemAlertRequestEvent;
			page.SystemChoiceDialogRequestEvent += OnSystemChoiceDialogRequestEvent;
		}

		public event ARPAlertDismissedDelegate AlertDismissedEvent;

		public void OpenDialog(int tag, string title, string msg, string cancelButtonTitle, ARPAlertDismissedDelegate callback)
		{
			// One pending callback per tag: a second dialog opened with the same tag before the
			// first closes replaces the first callback, so only the second callback runs.
			callbacks[tag] = callback;
			SystemDialogBridgeManager.SharedInstance.OpenDialog(tag, title, msg, cancelButtonTitle);
		}

		public void OpenYesNoDialog(int tag, string title, string msg, string cancelButtonTitle, string confirmButtonTitle, ARPAlertDismissedDelegate callback)
		{
			callbacks[tag] = callback;
			SystemDialogBridgeManager.SharedInstance.OpenChoiceDialog(tag, title, msg, cancelButtonTitle, confirmButtonTitle);
		}

		private void OnSystemAlertRequestEvent(string title, string msg, string cancelButtonTitle, int tag)
		{
			OpenDialog(tag, title, msg, cancelButtonTitle, NotifyPage);
		}

		private void OnSystemChoiceDialogRequestEvent(string title, string msg, string yesButtonTitle, string noButtonTitle, int tag)
		{
			// The page's no button becomes the cancel button and its yes button the confirm
			// button, so the argument order differs from the request.
			OpenYesNoDialog(tag, title, msg, noButtonTitle, yesButtonTitle, NotifyPage);
		}

		private void NotifyPage(int tag, string dismissMessage)
		{
			ARPCoherentControllerManager.SharedInstance.NotifySystemAlertResponse(tag, dismissMessage);
		}

		private void OnAlertDismissed(int tag, string dismissMessage)
		{
			ARPAlertDismissedDelegate callback;
			if (callbacks.TryGetValue(tag, out callback))
			{
				// The entry is removed before the call, so each callback runs once, and a callback
				// that reopens the same tag keeps its new entry.
				callbacks.Remove(tag);
				callback(tag, dismissMessage);
			}

			// Raised for every dismissal, including tags that have no callback.
			if (AlertDismissedEvent != null)
			{
				AlertDismissedEvent(tag, dismissMessage);
			}
		}
	}
}
