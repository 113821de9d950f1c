using System;
using UnityEngine;

namespace Zenvoro.Coherent
{
	public delegate void CoherentBridgeDelegate(ICoherentBridge bridge);
	
	//initialisation
	public delegate void CoherentInitialised();
	
	//Call when your JavaScript application initializes from within the JavaScript.
	public delegate void CoherentReadyForBindings();
	
	//Call when your JavaScript application loses its handles, for example during page reload.
	public delegate void CoherentReleasedBindings();
	
	
	//successfully loaded a path
	public delegate void CoherentLoadFinished(string validatedPath, int statusCode);
	/// <summary>
	/// Detail variants add the frame id and main-frame flag, so handlers can ignore loads from
	/// sub-frames.
	/// </summary>
	public delegate void CoherentLoadFinishedDetail(string validatedPath, int statusCode, global::Coherent.UI.Mobile.HTTPHeader[] headers, int frameid, bool isMainFrame);
	//failed to load a path
	public delegate void CoherentLoadFailed(string validatedPath, string error);
	public delegate void CoherentLoadFailedDetail(string validatedPath, string error, int frameid, bool isMainFrame);
	
	//js is navigating somewhere after being loaded
	public delegate void CoherentNavigatedTo(string path);
	
	//Called when a URL is to be parsed... allows path overrides to access local files while still keeping relative paths intact for JS/CSS etc,
	public delegate bool CoherentParseURLHandler(string url, out string parsedUrl);
	
	
	//will get these events when the Coherent View is about to process a URL or has processed one
	//Assign a parse url handler to this to intercept the URL request...
	public delegate bool CoherentURLRequest(string url);
	/// <summary>
	/// requestAllowed reports the outcome, so a listener can tell a blocked URL from one that went
	/// through.
	/// </summary>
	public delegate void CoherentURLProcessed(string url, bool requestAllowed);
	
	//handlers for when JS is ready for each binding and when they go are lost. If either of these handlers return false,
	//the binding becomes 'disabled' - allows you to control how JS code interacts with a layer (on a per binding, per path basis)! :)
	public delegate bool CoherentReadyForBindingsHandler(int frameId, string path, bool isMainFrame);
	public delegate bool CoherentLostBindingsHandler(int frameId, string path, bool isMainFrame);
	
	
	
	
	/// <summary>
	/// Wraps a Coherent UI mobile view: lifecycle events, URL handling, script calls, bindings and
	/// view geometry.
	/// </summary>
	public interface ICoherentBridge
	{
		
		//initialisation events
		event CoherentInitialised CoherentInitialisedEvent;
		event CoherentReadyForBindings ReadyForBindingsEvent;
		event CoherentReleasedBindings BindingsReleasedEvent;
		
		//load events -- for url load, only fired when assigned path fails to load at runtime, or we are asked to load a url
		event CoherentLoadFinished PathLoadFinishedEvent;
		event CoherentLoadFinishedDetail PathLoadFinishedDetailEvent;
		event CoherentLoadFailed PathLoadFailedEvent;
		event CoherentLoadFailedDetail PathLoadFailedDetailEvent;
		
		//request events
		event CoherentURLRequest PathRequestProcessingEventHandler;
		event CoherentURLProcessed PathRequestProcessedEvent;
		
		
		bool IsInitialised {get;}
		bool IsVisible {get;set;}
		
		bool IsReadyForBindings {get;}
		/// <summary>
		/// These handlers are settable properties rather than events, so assigning one replaces any
		/// handler set before.
		/// </summary>
		CoherentReadyForBindingsHandler ReadyForBindingsHandler {get;set;}
		CoherentLostBindingsHandler BindingsLostHandler{get;set;}
		
		
		
		//allows us to override the url that is being loaded, so we can load local files from relative directories and keep any js/css paths intact
		CoherentParseURLHandler ParseURLHandler {get;set;}
		
		
		bool IsSurfaceView {get;}
		
		
		//some JS operations can use the texture from a coherent view to achieve effects...
		Texture Tex { get; }
		
		int ViewX { get; set; }
		int ViewY { get; set; }
		int ViewWidth { get; set; }
		int ViewHeight { get; set; }
		
		/// <summary>
		/// ViewRect covers the same geometry as ViewX, ViewY, ViewWidth and ViewHeight.
		/// </summary>
		Rect ViewRect { get; set; }

		
		
		void SetProxyObject(object toObj);
		object GetProxyObject();
		
		string GetCurrentPath();
		void Load(string url);
		
		void ExecuteScript(string script);
		
		void TriggerEvent(string eventName);
		/// <summary>
		/// TriggerEvent(name) with no extra values resolves to the single-argument overload, not to
		/// this one with an empty array.
		/// </summary>
		void TriggerEvent(string eventName, params object[] vals);
		
		
		void RegisterEvent(Delegate handler);
		void RegisterEvent(string eventName, Delegate handler);
		
		void RegisterCall(Delegate handler);
		void RegisterCall(string methodName, Delegate handler);
		
		
	}
}
