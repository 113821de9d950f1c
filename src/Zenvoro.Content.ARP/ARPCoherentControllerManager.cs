/*
 * A lazily created singleton between the app and the page in a Coherent view. Joining a bridge
 * moves its listeners off any earlier bridge, copies readiness and visibility onto the new one,
 * and registers every page binding through it. Page loads are tracked in loadingPage and
 * loadingPageKind. LoadPage sets both; a failed main-frame load clears loadingPage; and the next
 * ready-for-bindings clears it and raises the preloader or landing event for the kind that was
 * loading. Each call into the page goes through Trigger.
 */
using System;
using UnityEngine;
using Zenvoro.Coherent;

namespace Zenvoro.Content.ARP
{
	// The app's side of the page: each event below is raised by the page's call of the same name, and
	// each call into the page goes out under the name of its member. The page view is joined with
	// SetCoherentBridge; until then the calls into the page go nowhere.
	public class ARPCoherentControllerManager : IARPCoherentController
	{
		#region Singleton look-ups

		/// <summary>
		/// Created on first use, by SharedInstance or SetCoherentBridge, and never reset.
		/// </summary>
		static ARPCoherentControllerManager cachedInstance;

		public static IARPCoherentController SharedInstance
		{
			get { return Instance; }
		}

		static ARPCoherentControllerManager Instance
		{
			get
			{
				if (cachedInstance == null)
				{
					cachedInstance = new ARPCoherentControllerManager();
				}
				return cachedInstance;
			}
		}

		/// <summary>
		/// May be called again with another bridge. The old bridge's listeners are removed here,
		/// but the bindings registered on the old bridge stay there.
		/// </summary>
		public static void SetCoherentBridge(ICoherentBridge bridge)
		{
			Instance.JoinBridge(bridge);
		}

		#endregion

		/// <summary>
		/// The kind of page that is loading decides which loaded event OnReadyForBindings raises.
		/// </summary>
		enum PageKind { Page, Preloader, Landing }

		ICoherentBridge bridge;
		ARPCoherentWebBridge webBridge;
		/// <summary>
		/// Starts true and is kept even with no bridge, so a bridge joined later gets the last
		/// value set.
		/// </summary>
		bool primaryViewVisible = true;
		/// <summary>
		/// Read only while loadingPage was set; it keeps its last value after a load ends.
		/// </summary>
		PageKind loadingPageKind;
		string loadingPage;

		ARPCoherentControllerManager()
		{
			// Made once, so the content-side events keep their subscribers across bridge changes.
			webBridge = new ARPCoherentWebBridge(this);
		}

		#region Events from the page

		public event DocumentReadyDelegate DocumentReadyEvent;
		public event PreloadPageLoadedDelegate PreloadPageLoadedEvent;
		public event HideInitialSplashDelegate HideInitialSplashEvent;
		public event PreloadPageLockRequestDelegate PreloadPageLockRequestEvent;
		public event PreloadPageUnlockRequestDelegate PreloadPageUnlockRequestEvent;
		public event PageDataDownloadCancelRequestDelegate PageDataDownloadCancelRequestEvent;
		public event LandingPageLoadedDelegate LandingPageLoadedEvent;
		public event CaptureScreenShotRequestDelegate CaptureScreenShotRequestEvent;
		public event SaveScreenShotToCameraRollRequestDelegate SaveScreenShotToCameraRollRequestEvent;
		public event CompositeScreenShotRequestDelegate CompositeScreenShotRequestEvent;
		public event ActivateChannelDelegate ActivateChannelRequestEvent;
		public event ChannelListSkipDelegate ChannelListSkipEvent;
		public event SceneUILoadedDelegate SceneUILoadedEvent;
		public event SystemAlertRequestDelegate SystemAlertRequestEvent;
		public event SystemChoiceDialogRequestDelegate SystemChoiceDialogRequestEvent;
		public event ShareContentRequestDelegate ShareContentRequestEvent;
		public event DiagnosticsReportRequestDelegate DiagnosticsReportRequestEvent;
		public event RemoveGalleryItemsDelegate RemoveGalleryItemsEvent;
		public event RemoveGalleryItemDelegate RemoveGalleryItemEvent;
		public event SavePhotoToGalleryDelegate SavePhotoToGalleryEvent;
		public event OpenUrlRequestDelegate OpenUrlRequestEvent;
		public event AnalyticsLogRequestDelegate AnalyticsLogRequestEvent;

		public GetUnlockCodeDelegate Callback_GetUnlockCode { get; set; }
		public GetGalleryItemsJSONDelegate Callback_GetGalleryItems { get; set; }

		// Binds each event and call of the page under its member name.
		void RegisterPageBindings()
		{
			// Each lambda reads the event field when the page fires it, so subscribers added after
			// binding are still reached, and with no subscriber the page's event is dropped.
			// DocumentReadyEvent can therefore come both from the page and from
			// OnReadyForBindings.
			bridge.RegisterEvent("DocumentReadyEvent", new DocumentReadyDelegate(() => { if (DocumentReadyEvent != null) DocumentReadyEvent(); }));
			bridge.RegisterEvent("PreloadPageLoadedEvent", new PreloadPageLoadedDelegate(() => { if (PreloadPageLoadedEvent != null) PreloadPageLoadedEvent(); }));
			bridge.RegisterEvent("HideInitialSplashEvent", new HideInitialSplashDelegate(() => { if (HideInitialSplashEvent != null) HideInitialSplashEvent(); }));
			bridge.RegisterEvent("PreloadPageLockRequestEvent", new PreloadPageLockRequestDelegate(() => { if (PreloadPageLockRequestEvent != null) PreloadPageLockRequestEvent(); }));
			bridge.RegisterEvent("PreloadPageUnlockRequestEvent", new PreloadPageUnlockRequestDelegate(() => { if (PreloadPageUnlockRequestEvent != null) PreloadPageUnlockRequestEvent(); }));
			bridge.RegisterEvent("PageDataDownloadCancelRequestEvent", new PageDataDownloadCancelRequestDelegate(() => { if (PageDataDownloadCancelRequestEvent != null) PageDataDownloadCancelRequestEvent(); }));
			bridge.RegisterEvent("LandingPageLoadedEvent", new LandingPageLoadedDelegate(() => { if (LandingPageLoadedEvent != null) LandingPageLoadedEvent(); }));
			bridge.RegisterEvent("CaptureScreenShotRequestEvent", new CaptureScreenShotRequestDelegate(() => { if (CaptureScreenShotRequestEvent != null) CaptureScreenShotRequestEvent(); }));
			bridge.RegisterEvent("SaveScreenShotToCameraRollRequestEvent", new SaveScreenShotToCameraRollRequestDelegate((atPath, albumName) => { if (SaveScreenShotToCameraRollRequestEvent != null) SaveScreenShotToCameraRollRequestEvent(atPath, albumName); }));
			bridge.RegisterEvent("CompositeScreenShotRequestEvent", new CompositeScreenShotRequestDelegate((atPath, framePath, useFrameDimensions) => { if (CompositeScreenShotRequestEvent != null) CompositeScreenShotRequestEvent(atPath, framePath, useFrameDimensions); }));
			bridge.RegisterEvent("ActivateChannelRequestEvent", new ActivateChannelDelegate(id => { if (ActivateChannelRequestEvent != null) ActivateChannelRequestEvent(id); }));
			bridge.RegisterEvent("ChannelListSkipEvent", new ChannelListSkipDelegate(() => { if (ChannelListSkipEvent != null) ChannelListSkipEvent(); }));
			bridge.RegisterEvent("SceneUILoadedEvent", new SceneUILoadedDelegate(error => { if (SceneUILoadedEvent != null) SceneUILoadedEvent(error); }));
			bridge.RegisterEvent("SystemAlertRequestEvent", new SystemAlertRequestDelegate((title, msg, cancelButtonTitle, tag) => { if (SystemAlertRequestEvent != null) SystemAlertRequestEvent(title, msg, cancelButtonTitle, tag); }));
			bridge.RegisterEvent("SystemChoiceDialogRequestEvent", new SystemChoiceDialogRequestDelegate((title, msg, yesButtonTitle, noButtonTitle, tag) => { if (SystemChoiceDialogRequestEvent != null) SystemChoiceDialogRequestEvent(title, msg, yesButtonTitle, noButtonTitle, tag); }));
			bridge.RegisterEvent("ShareContentRequestEvent", new ShareContentRequestDelegate((msg, url, photoPath) => { if (ShareContentRequestEvent != null) ShareContentRequestEvent(msg, url, photoPath); }));
			bridge.RegisterEvent("DiagnosticsReportRequestEvent", new DiagnosticsReportRequestDelegate(() => { if (DiagnosticsReportRequestEvent != null) DiagnosticsReportRequestEvent(); }));
			bridge.RegisterEvent("RemoveGalleryItemsEvent", new RemoveGalleryItemsDelegate(forCollection => { if (RemoveGalleryItemsEvent != null) RemoveGalleryItemsEvent(forCollection); }));
			bridge.RegisterEvent("RemoveGalleryItemEvent", new RemoveGalleryItemDelegate(itemID => { if (RemoveGalleryItemEvent != null) RemoveGalleryItemEvent(itemID); }));
			bridge.RegisterEvent("SavePhotoToGalleryEvent", new SavePhotoToGalleryDelegate((photoPath, forCollection) => { if (SavePhotoToGalleryEvent != null) SavePhotoToGalleryEvent(photoPath, forCollection); }));
			bridge.RegisterEvent("OpenUrlRequestEvent", new OpenUrlRequestDelegate((url, external) => { if (OpenUrlRequestEvent != null) OpenUrlRequestEvent(url, external); }));
			bridge.RegisterEvent("AnalyticsLogRequestEvent", new AnalyticsLogRequestDelegate((eventName, message) => { if (AnalyticsLogRequestEvent != null) AnalyticsLogRequestEvent(eventName, message); }));

			// Calls return a value to the page; with no app callback set, the page gets null.
			bridge.RegisterCall("Callback_GetUnlockCode", new GetUnlockCodeDelegate(() => Callback_GetUnlockCode != null ? Callback_GetUnlockCode() : null));
			bridge.RegisterCall("Callback_GetGalleryItems", new GetGalleryItemsJSONDelegate(forCollection => Callback_GetGalleryItems != null ? Callback_GetGalleryItems(forCollection) : null));

			// The content bindings go on the same bridge in the same pass.
			webBridge.RegisterPageBindings(bridge);
		}

		#endregion

		#region The page view

		public bool DocumentReady { get; private set; }

		public bool PrimaryViewVisible
		{
			get { return primaryViewVisible; }
			set
			{
				primaryViewVisible = value;
				// Without a bridge the value is only stored and is applied when a bridge joins.
				if (bridge != null)
				{
					bridge.IsVisible = value;
				}
			}
		}

		public IARPCoherentBridge WebBridge
		{
			get { return webBridge; }
		}

		public string LastRequestedPage { get; private set; }

		public bool IsLoading
		{
			get { return loadingPage != null; }
		}

		public bool IsLoadingPage(string url)
		{
			// A null url never matches, and nothing matches while no page is loading.
			return loadingPage != null && loadingPage == url;
		}

		// The page gives no word when a channel UI is up.
		public bool IsLoadingChannelUI
		{
			get { return false; }
		}

		public bool HasLoadedPage { get; private set; }

		void JoinBridge(ICoherentBridge toBridge)
		{
			// Unsubscribing first stops the old bridge from changing this state after the switch.
			if (bridge != null)
			{
				bridge.ReadyForBindingsEvent -= OnReadyForBindings;
				bridge.BindingsReleasedEvent -= OnBindingsReleased;
				bridge.PathLoadFinishedEvent -= OnPathLoadFinished;
				bridge.PathLoadFailedEvent -= OnPathLoadFailed;
			}
			bridge = toBridge;
			// A bridge that is already bound counts as ready at once, but DocumentReadyEvent is
			// not raised for it.
			DocumentReady = bridge.IsReadyForBindings;
			bridge.IsVisible = primaryViewVisible;
			bridge.ReadyForBindingsEvent += OnReadyForBindings;
			bridge.BindingsReleasedEvent += OnBindingsReleased;
			bridge.PathLoadFinishedEvent += OnPathLoadFinished;
			bridge.PathLoadFailedEvent += OnPathLoadFailed;
			// Registered last; with CoherentViewBridge, a bridge that is already ready binds each
			// one immediately.
			RegisterPageBindings();
		}

		void LoadPage(string url, PageKind kind)
		{
			// LastRequestedPage keeps the URL after the load ends. With no bridge the URL is
			// recorded but not loaded, and a later join does not load it.
			LastRequestedPage = url;
			loadingPage = url;
			loadingPageKind = kind;
			if (bridge != null)
			{
				bridge.Load(url);
			}
		}

		void OnPathLoadFinished(string validatedPath, int statusCode)
		{
			// Set on the first finished main-frame load and never cleared.
			HasLoadedPage = true;
		}

		void OnPathLoadFailed(string validatedPath, string error)
		{
			Debug.LogError("ARPCoherentControllerManager: failed to load '" + validatedPath + "': " + error);
			// Only the loading flag is cleared; no loaded event is raised.
			loadingPage = null;
		}

		// A page that is ready for bindings is ready: the page that was asked for has loaded.
		void OnReadyForBindings()
		{
			// Read and cleared before any event is raised, so a handler that calls LoadPage starts
			// a new load that this pass does not clear.
			bool requestedPageLoaded = loadingPage != null;
			PageKind loadedKind = loadingPageKind;
			loadingPage = null;

			DocumentReady = true;
			if (DocumentReadyEvent != null)
			{
				DocumentReadyEvent();
			}

			// SetPreloaderPageURL(u) followed by ready raises DocumentReadyEvent and then
			// PreloadPageLoadedEvent. A ready with nothing loading, such as after the page
			// navigates itself, raises DocumentReadyEvent only, and plain pages add no second
			// event.
			if (requestedPageLoaded && loadedKind == PageKind.Preloader && PreloadPageLoadedEvent != null)
			{
				PreloadPageLoadedEvent();
			}
			else if (requestedPageLoaded && loadedKind == PageKind.Landing && LandingPageLoadedEvent != null)
			{
				LandingPageLoadedEvent();
			}
		}

		void OnBindingsReleased()
		{
			// HasLoadedPage and LastRequestedPage are left as they are.
			DocumentReady = false;
		}

		void Trigger(string eventName, params object[] args)
		{
			// Calls are dropped, not queued. With CoherentViewBridge they are also dropped while
			// its native view is missing.
			if (bridge != null)
			{
				bridge.TriggerEvent(eventName, args);
			}
		}

		#endregion

		#region Calls into the page

		public void LoadPage(string url)
		{
			LoadPage(url, PageKind.Page);
		}

		public void UnloadPage()
		{
			// Unloading is a load of about:blank, so it sets loadingPage and LastRequestedPage
			// like any other page.
			LoadPage("about:blank", PageKind.Page);
		}

		public void LoadARPUI(string url, string name, bool exclusive = true)
		{
			// The page receives url, name and exclusive in that order, with exclusive defaulting
			// to true.
			Trigger("LoadARPUI", url, name, exclusive);
		}

		public void UnloadARPUI()
		{
			Trigger("UnloadARPUI");
		}

		public void LoadChannelUI(string url)
		{
			Trigger("LoadChannelUI", url);
		}

		public void UnloadChannelUI()
		{
			Trigger("UnloadChannelUI");
		}

		public void SetPreloaderPageURL(string url)
		{
			// Setting the preloader or landing URL loads it at once in the main view, replacing
			// the current page; only the kind it is tracked under differs.
			LoadPage(url, PageKind.Preloader);
		}

		public void SetLandingPageURL(string url)
		{
			LoadPage(url, PageKind.Landing);
		}

		public void RequestReturnToLandingPage()
		{
			Trigger("RequestReturnToLandingPage");
		}

		public void NotifyUnlockCodeChanged(string unlockCode)
		{
			Trigger("NotifyUnlockCodeChanged", unlockCode);
		}

		public void NotifyPageRequestProcessStarted()
		{
			Trigger("NotifyPageRequestProcessStarted");
		}

		public void NotifyPageRequestProcessProgress(float progress)
		{
			Trigger("NotifyPageRequestProcessProgress", progress);
		}

		public void NotifyPageRequestProcessSuccess(bool downloadRequired)
		{
			Trigger("NotifyPageRequestProcessSuccess", downloadRequired);
		}

		public void NotifyPageRequestProcessFailed(string error)
		{
			Trigger("NotifyPageRequestProcessFailed", error);
		}

		public void NotifyPageDownloadProcessStarted()
		{
			Trigger("NotifyPageDownloadProcessStarted");
		}

		public void NotifyPageDownloadProcessProgress(float progress)
		{
			Trigger("NotifyPageDownloadProcessProgress", progress);
		}

		public void NotifyPageDownloadProcessSuccess()
		{
			Trigger("NotifyPageDownloadProcessSuccess");
		}

		public void NotifyPageDownloadProcessFailed(string error)
		{
			Trigger("NotifyPageDownloadProcessFailed", error);
		}

		public void NotifyChannelListRequestStarted()
		{
			Trigger("NotifyChannelListRequestStarted");
		}

		public void NotifyChannelListRequestProgress(float percentage)
		{
			Trigger("NotifyChannelListRequestProgress", percentage);
		}

		public void NotifyChannelListRequestCompleted()
		{
			Trigger("NotifyChannelListRequestCompleted");
		}

		public void NotifyChannelListRequestFailure(belmevel.Internal.ChannelListRequestErrorType errorCode)
		{
			Trigger("NotifyChannelListRequestFailure", errorCode);
		}

		public void NotifyChannelDownloadStarted(string channelID)
		{
			Trigger("NotifyChannelDownloadStarted", channelID);
		}

		public void NotifyChannelDownloadProgress(string channelID, float percentage, int byteSize)
		{
			// The page receives the channel ID, the percentage and the byte size in that order.
			Trigger("NotifyChannelDownloadProgress", channelID, percentage, byteSize);
		}

		public void NotifyChannelDownloadCompleted(string channelID)
		{
			Trigger("NotifyChannelDownloadCompleted", channelID);
		}

		public void NotifyChannelDownloadFailure(string channelID, string error)
		{
			Trigger("NotifyChannelDownloadFailure", channelID, error);
		}

		public void NotifyCanSkipChannelDownload(string channelID, int skipState)
		{
			// skipState goes to the page as the int given.
			Trigger("NotifyCanSkipChannelDownload", channelID, skipState);
		}

		public void NotifyChannelLoadStarted(string channelID)
		{
			Trigger("NotifyChannelLoadStarted", channelID);
		}

		public void NotifyChannelLoadProgress(string channelID, float percentage)
		{
			Trigger("NotifyChannelLoadProgress", channelID, percentage);
		}

		public void NotifyChannelLoadCompleted(string channelID)
		{
			Trigger("NotifyChannelLoadCompleted", channelID);
		}

		public void NotifyChannelLoadFailed(string channelID, string error)
		{
			Trigger("NotifyChannelLoadFailed", channelID, error);
		}

		public void NotifyChannelUnloadStarted(string channelID)
		{
			Trigger("NotifyChannelUnloadStarted", channelID);
		}

		public void NotifyChannelUnloadProgress(string channelID, float percentage)
		{
			Trigger("NotifyChannelUnloadProgress", channelID, percentage);
		}

		public void NotifyChannelUnloadCompleted(string channelID)
		{
			Trigger("NotifyChannelUnloadCompleted", channelID);
		}

		public void NotifyChannelUnloadFailed(string channelID, string error)
		{
			Trigger("NotifyChannelUnloadFailed", channelID, error);
		}

		public void NotifyLastLoadedChannelID(string channelID)
		{
			Trigger("NotifyLastLoadedChannelID", channelID);
		}

		/// <summary>
		/// The ARP notifications carry the ARP's ID first; the progress notifications add a
		/// percentage and the failure notifications add an error.
		/// </summary>
		public void NotifyARPLoadStarted(string ID)
		{
			Trigger("NotifyARPLoadStarted", ID);
		}

		public void NotifyARPLoadProgress(string ID, float percentage)
		{
			Trigger("NotifyARPLoadProgress", ID, percentage);
		}

		public void NotifyARPLoadCompleted(string ID)
		{
			Trigger("NotifyARPLoadCompleted", ID);
		}

		public void NotifyARPLoadCancelled(string ID)
		{
			Trigger("NotifyARPLoadCancelled", ID);
		}

		public void NotifyARPLoadFailed(string ID, string error)
		{
			Trigger("NotifyARPLoadFailed", ID, error);
		}

		public void NotifyARPUnloadStarted(string ID)
		{
			Trigger("NotifyARPUnloadStarted", ID);
		}

		public void NotifyARPUnloadProgress(string ID, float percentage)
		{
			Trigger("NotifyARPUnloadProgress", ID, percentage);
		}

		public void NotifyARPUnloadCompleted(string ID)
		{
			Trigger("NotifyARPUnloadCompleted", ID);
		}

		public void NotifyARPUnloadFailed(string ID, string error)
		{
			Trigger("NotifyARPUnloadFailed", ID, error);
		}

		public void NotifyARPReady(string ID)
		{
			Trigger("NotifyARPReady", ID);
		}

		public void NotifyARPShown(string ID)
		{
			Trigger("NotifyARPShown", ID);
		}

		public void NotifyARPHidden(string ID)
		{
			Trigger("NotifyARPHidden", ID);
		}

		public void NotifyScreenshotCaptured(string url)
		{
			Trigger("NotifyScreenshotCaptured", url);
		}

		public void NotifyScreenshotFailed(string error)
		{
			Trigger("NotifyScreenshotFailed", error);
		}

		public void NotifyScreenshotSavedToCameraRoll(string url)
		{
			Trigger("NotifyScreenshotSavedToCameraRoll", url);
		}

		public void NotifyScreenshotSaveToCameraRollFailed(string url, string error)
		{
			Trigger("NotifyScreenshotSaveToCameraRollFailed", url, error);
		}

		public void NotifyTextureCompositeSuccess(string origTex, string newTexPath)
		{
			// The original texture comes first, then the new path here or the error in the failure
			// case.
			Trigger("NotifyTextureCompositeSuccess", origTex, newTexPath);
		}

		public void NotifyTextureCompositeFailure(string origTex, string error)
		{
			Trigger("NotifyTextureCompositeFailure", origTex, error);
		}

		public void NotifyGallerySaveSuccess(string itemJSON)
		{
			// The saved item is passed as the JSON string it was given in.
			Trigger("NotifyGallerySaveSuccess", itemJSON);
		}

		public void NotifyGallerySaveFailed(string itemPath, string error)
		{
			Trigger("NotifyGallerySaveFailed", itemPath, error);
		}

		public void NotifySplashTexURL(string url)
		{
			Trigger("NotifySplashTexURL", url);
		}

		public void NotifySystemAlertResponse(int tag, string responseMsg)
		{
			// ARPAlertBridgeManager calls this when a page-requested dialog closes, passing the
			// dialog's tag and the label of the button that closed it.
			Trigger("NotifySystemAlertResponse", tag, responseMsg);
		}

		public void ConsoleLog(string msg)
		{
			// ARPAppDiagnosticsBehaviour uses this to show its report in the page's console.
			Trigger("ConsoleLog", msg);
		}

		#endregion

		// The content side of the page: instructions from the page, and the state and events the
		// content and the app push to it.
		class ARPCoherentWebBridge : IARPCoherentBridge
		{
			/// <summary>
			/// Used only to reach the manager's Trigger.
			/// </summary>
			ARPCoherentControllerManager manager;

			public ARPCoherentWebBridge(ARPCoherentControllerManager manager)
			{
				this.manager = manager;
			}

			public event WebDelegate_ContentInstructionRequest ContentInstructionRequest;
			public event WebDelegate_JSInputStatusUpdated JSInputUpdated;

			public void RegisterPageBindings(ICoherentBridge bridge)
			{
				// Called from the manager's RegisterPageBindings, so these bindings are added on
				// every bridge join.
				bridge.RegisterEvent("ContentInstructionRequest", new WebDelegate_ContentInstructionRequest(OnContentInstructionRequest));
				bridge.RegisterEvent("JSInputUpdated", new WebDelegate_JSInputStatusUpdated(OnJSInputUpdated));
			}

			void OnContentInstructionRequest(string contentName, string category, string methodName, params object[] parameters)
			{
				// The parameters array is passed on as it came, and the event is dropped with no
				// subscriber.
				if (ContentInstructionRequest != null)
				{
					ContentInstructionRequest(contentName, category, methodName, parameters);
				}
			}

			void OnJSInputUpdated(JSTouch[] touches)
			{
				if (JSInputUpdated != null)
				{
					JSInputUpdated(touches);
				}
			}

			public void ShowOverlay(string url)
			{
				manager.Trigger("ShowOverlay", url);
			}

			public void HideOverlay()
			{
				manager.Trigger("HideOverlay");
			}

			public void NotifyContentEvent(string fromContentName, string category, string eventName, params object[] parameters)
			{
				// parameters travels as one element, so the page gets it as a single array after
				// the three names, not spread out.
				manager.Trigger("NotifyContentEvent", fromContentName, category, eventName, parameters);
			}

			public void NotifyGameState(GameState gameState)
			{
				// The state objects are passed to Trigger as they are.
				manager.Trigger("NotifyGameState", gameState);
			}

			public void NotifyInputState(InputState inputState)
			{
				manager.Trigger("NotifyInputState", inputState);
			}

			public void NotifyViewerState(string viewerStateJSON)
			{
				manager.Trigger("NotifyViewerState", viewerStateJSON);
			}

			public void NotifySyncState(SyncState syncState)
			{
				manager.Trigger("NotifySyncState", syncState);
			}

			public void NotifyBuildInfo(BuildInfo buildInfo)
			{
				manager.Trigger("NotifyBuildInfo", buildInfo);
			}
		}
	}
}
