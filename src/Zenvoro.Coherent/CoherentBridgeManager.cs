/*
 * Adapts a CoherentUIView to ICoherentBridge. Registered events and calls go into the bridge's own
 * lists, and when the view's main frame is ready for bindings all of them are bound. After that,
 * IsReadyForBindings lets new registrations bind at once. The view listener's callbacks become the
 * bridge's events: the plain events fire for the main frame only, and the detail events fire for
 * every frame. Load passes a URL through an optional parser and then an optional approval handler
 * before it reaches the view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvoro.Coherent
{
	public class CoherentBridgeManager
	{
		public static ICoherentBridge BridgeFor(CoherentUIView view)
		{
			// Each call makes a new bridge with its own listener subscriptions and its own binding
			// lists.
			return new CoherentViewBridge(view);
		}

		// An ICoherentBridge over a CoherentUIView: the bindings are kept here and bound again each
		// time a page of the view is ready for them.
		class CoherentViewBridge : ICoherentBridge
		{
			CoherentUIView view;
			object proxyObject;
			/// <summary>
			/// Kept in registration order with no duplicate check, so a name registered twice is
			/// bound twice on every pass.
			/// </summary>
			List<KeyValuePair<string, Delegate>> events = new List<KeyValuePair<string, Delegate>>();
			List<KeyValuePair<string, Delegate>> calls = new List<KeyValuePair<string, Delegate>>();

			public CoherentViewBridge(CoherentUIView view)
			{
				this.view = view;
				// A view whose native View already exists counts as initialised now; otherwise
				// OnViewCreated sets the flag later.
				IsInitialised = view.View != null;
				view.Listener.ViewCreated += OnViewCreated;
				view.Listener.FinishLoad += OnFinishLoad;
				view.Listener.FailLoad += OnFailLoad;
				view.Listener.ReadyForBindings += OnReadyForBindings;
				view.Listener.BindingsReleased += OnBindingsReleased;
			}

			#region ICoherentBridge implementation

			public event CoherentInitialised CoherentInitialisedEvent;
			public event CoherentReadyForBindings ReadyForBindingsEvent;
			public event CoherentReleasedBindings BindingsReleasedEvent;
			public event CoherentLoadFinished PathLoadFinishedEvent;
			public event CoherentLoadFinishedDetail PathLoadFinishedDetailEvent;
			public event CoherentLoadFailed PathLoadFailedEvent;
			public event CoherentLoadFailedDetail PathLoadFailedDetailEvent;
			public event CoherentURLRequest PathRequestProcessingEventHandler;
			public event CoherentURLProcessed PathRequestProcessedEvent;

			public bool IsInitialised { get; private set; }

			public bool IsVisible
			{
				get { return view.enabled; }
				set { view.enabled = value; }
			}

			public bool IsReadyForBindings { get; private set; }
			public CoherentReadyForBindingsHandler ReadyForBindingsHandler { get; set; }
			public CoherentLostBindingsHandler BindingsLostHandler { get; set; }
			public CoherentParseURLHandler ParseURLHandler { get; set; }

			public bool IsSurfaceView
			{
				get { return false; }
			}

			public Texture Tex
			{
				get { return null; }
			}

			/// <summary>
			/// ViewX and ViewY are only stored here, while width and height go straight to the
			/// view, so setting ViewRect resizes the view but only records its position.
			/// </summary>
			public int ViewX { get; set; }

			public int ViewY { get; set; }

			public int ViewWidth
			{
				get { return view.Width; }
				set { view.Width = value; }
			}

			public int ViewHeight
			{
				get { return view.Height; }
				set { view.Height = value; }
			}

			public Rect ViewRect
			{
				get { return new Rect(ViewX, ViewY, ViewWidth, ViewHeight); }
				set
				{
					// The casts truncate: an x of 10.7 is stored as 10.
					ViewX = (int)value.x;
					ViewY = (int)value.y;
					ViewWidth = (int)value.width;
					ViewHeight = (int)value.height;
				}
			}

			public void SetProxyObject(object toObj)
			{
				proxyObject = toObj;
			}

			public object GetProxyObject()
			{
				return proxyObject;
			}

			public string GetCurrentPath()
			{
				return view.Page;
			}

			public void Load(string url)
			{
				string parsedUrl;
				// With no parser, or one that returns false, the URL is used as given.
				if (ParseURLHandler == null || !ParseURLHandler(url, out parsedUrl))
				{
					parsedUrl = url;
				}
				// With no approval handler every URL is allowed; PathRequestProcessedEvent hears
				// the verdict even when the URL is refused.
				bool allowed = PathRequestProcessingEventHandler == null || PathRequestProcessingEventHandler(parsedUrl);
				if (PathRequestProcessedEvent != null)
				{
					PathRequestProcessedEvent(parsedUrl, allowed);
				}
				if (!allowed)
				{
					return;
				}
				// Before the native view exists, the URL is stored as the view's Page instead of
				// being loaded now.
				if (view.View != null)
				{
					view.View.Load(parsedUrl);
				}
				else
				{
					view.Page = parsedUrl;
				}
			}

			public void ExecuteScript(string script)
			{
				// Scripts here and triggered events below are dropped while the native view is
				// missing.
				if (view.View != null)
				{
					view.View.ExecuteScript(script);
				}
			}

			public void TriggerEvent(string eventName)
			{
				TriggerEvent(eventName, new object[0]);
			}

			public void TriggerEvent(string eventName, params object[] vals)
			{
				if (view.View != null)
				{
					view.View.TriggerEvent(eventName, vals);
				}
			}

			public void RegisterEvent(Delegate handler)
			{
				// The handler's method name becomes the name the page uses for the event;
				// RegisterCall does the same.
				RegisterEvent(handler.Method.Name, handler);
			}

			public void RegisterEvent(string eventName, Delegate handler)
			{
				events.Add(new KeyValuePair<string, Delegate>(eventName, handler));
				// If the page is already bound, the new binding goes on at once; otherwise it
				// waits in the list for OnReadyForBindings.
				if (IsReadyForBindings)
				{
					view.View.RegisterForEvent(eventName, handler);
				}
			}

			public void RegisterCall(Delegate handler)
			{
				RegisterCall(handler.Method.Name, handler);
			}

			public void RegisterCall(string methodName, Delegate handler)
			{
				calls.Add(new KeyValuePair<string, Delegate>(methodName, handler));
				if (IsReadyForBindings)
				{
					view.View.BindCall(methodName, handler);
				}
			}

			#endregion

			void OnViewCreated(global::Coherent.UI.Mobile.View createdView)
			{
				IsInitialised = true;
				if (CoherentInitialisedEvent != null)
				{
					CoherentInitialisedEvent();
				}
			}

			void OnFinishLoad(int frameId, string validatedPath, bool isMainFrame, int statusCode, global::Coherent.UI.Mobile.HTTPHeader[] headers)
			{
				if (isMainFrame && PathLoadFinishedEvent != null)
				{
					PathLoadFinishedEvent(validatedPath, statusCode);
				}
				if (PathLoadFinishedDetailEvent != null)
				{
					PathLoadFinishedDetailEvent(validatedPath, statusCode, headers, frameId, isMainFrame);
				}
			}

			void OnFailLoad(int frameId, string validatedPath, bool isMainFrame, string error)
			{
				if (isMainFrame && PathLoadFailedEvent != null)
				{
					PathLoadFailedEvent(validatedPath, error);
				}
				if (PathLoadFailedDetailEvent != null)
				{
					PathLoadFailedDetailEvent(validatedPath, error, frameId, isMainFrame);
				}
			}

			void OnReadyForBindings(int frameId, string path, bool isMainFrame)
			{
				// Child frames are ignored, and a ReadyForBindingsHandler that returns false
				// vetoes this pass: nothing is bound and IsReadyForBindings keeps its value.
				if (!isMainFrame || (ReadyForBindingsHandler != null && !ReadyForBindingsHandler(frameId, path, isMainFrame)))
				{
					return;
				}
				foreach (var call in calls)
				{
					view.View.BindCall(call.Key, call.Value);
				}
				foreach (var evt in events)
				{
					view.View.RegisterForEvent(evt.Key, evt.Value);
				}
				// Set only after every binding is made, so registrations from a
				// ReadyForBindingsEvent handler bind directly and are also kept for later pages.
				IsReadyForBindings = true;
				if (ReadyForBindingsEvent != null)
				{
					ReadyForBindingsEvent();
				}
			}

			void OnBindingsReleased(int frameId, string path, bool isMainFrame)
			{
				// Only a main-frame release that follows a successful bind clears readiness. The
				// lists stay intact for the next page.
				if (!isMainFrame || !IsReadyForBindings)
				{
					return;
				}
				IsReadyForBindings = false;
				if (BindingsLostHandler != null)
				{
					BindingsLostHandler(frameId, path, isMainFrame);
				}
				if (BindingsReleasedEvent != null)
				{
					BindingsReleasedEvent();
				}
			}
		}
	}
}
