/*
 * Declares events for URL-open and analytics messages received from the app, plus an assignable
 * callback for opening a URL.
 */
using UnityEngine;

namespace Zenvoro.Coherent
{
	public delegate void URLDelegate(string url);
	public delegate void EventDelegate(string eventName, string data);
	
	public interface IZenvoroCoherentAppListener
	{
		event URLDelegate URLOpenMessageReceived;

		event EventDelegate AnalyticsEventReceived;

		URLDelegate HandleOpenURLCB { get;set;}
	}
	
	
}
