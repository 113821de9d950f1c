/*
 * Declares alert dialogs in a one-button form and a yes/no form. Each call takes an integer tag
 * and a callback, and a dismissal event reports that tag together with a message.
 */
using UnityEngine;

namespace Zenvoro.Content
{
	public delegate void ARPAlertDismissedDelegate(int tag, string dismissMessage);
	
	public interface IARPAlertBridge
	{
		
		event ARPAlertDismissedDelegate AlertDismissedEvent;
		
		void OpenDialog(int tag, string title, string msg, string cancelButtonTitle, ARPAlertDismissedDelegate callback);
		void OpenYesNoDialog(int tag, string title, string msg, string cancelButtonTitle, string confirmButtonTitle, ARPAlertDismissedDelegate callback);
	}
}
