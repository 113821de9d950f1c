/*
 * Runs the app's one-time startup sequence as a single coroutine. It shows a generated splash,
 * makes sure helper behaviours exist, installs the UI resources and creates the Coherent UI view.
 * It then shows a pre-landing page and retries the server refresh and landing-page download until
 * the needed data exists. After that it sets up analytics and the Vuforia key, loads the next
 * scene additively and finally shows the landing page. The handlers at the end of the class feed
 * state back into the coroutine: `preloadPageLocked` holds the switch to the landing page, and
 * `splashGO` can be destroyed early by a hide request.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using belmevel.Internal;
using Zenvoro.Content;
using Zenvoro.Content.ARP;
using Zenvoro.Content.Cache;
using Zenvoro.Coherent;
using Zenvoro.AR.QCAR;
using Brilarex.Utils;

namespace Zenvoro.Content.ARP
{

	/// <summary>
	/// Must sit in the first scene; its coroutine runs across several frames and waits on events
	/// raised by the UI page and the installer.
	/// </summary>
	public class SetupController : MonoBehaviour {

		/// <summary>
		/// Installs the UI resources into the temporary cache before any view is created;
		/// `InstallDir` is read only after its completion event fires.
		/// </summary>
		public CoherentInstaller CUIInstaller;
		public CoherentUIView CoherentPrefab;
		/// <summary>
		/// When empty, the scene at the active scene's build index plus one is loaded instead.
		/// </summary>
		public string CustomNextLevelName;
		/// <summary>
		/// Seconds to wait before retrying a failed refresh or download; zero or less retries on
		/// the next frame.
		/// </summary>
		public float RetryRefreshDuration = 1.0f;

		/// <summary>
		/// Set and cleared by lock and unlock requests from the page; while true, `SetupLogic`
		/// waits before switching to the landing page.
		/// </summary>
		private bool preloadPageLocked = false;
		/// <summary>
		/// Root of the splash camera and texture, so destroying it removes both; after Unity
		/// destroys it, it compares equal to null and later destroy calls return early.
		/// </summary>
		private GameObject splashGO = null;


		/// <summary>
		/// Raised after the download op is built but before its first `MoveNext`, so handlers see
		/// the op before it starts.
		/// </summary>
		public event System.Action<ILandingPageDLOp> PageDownloadOpStartedEvent;
		/// <summary>
		/// Raised once the op has run to completion, whether or not its `Error` is set.
		/// </summary>
		public event System.Action<ILandingPageDLOp> PageDownloadOpFinishedEvent;

		void Start() {
			StartCoroutine(SetupLogic());
		}

		IEnumerator SetupLogic() {
			BelmevelResources eRes = BelmevelResources.SharedInstance;
			CoherentUIView uiView = null;
			string parsedUrl = null;

			// Load splash before processing anything else
			string splashTexPath = null;
			// Created first so the camera and texture below can be parented to it and removed
			// together.
			splashGO = new GameObject("Splash");
			Texture2D splashTex = eRes.GenerateSplashTex();

			splashTexPath = eRes.CustomSplashTexPath;
			// An existing splash file is deleted and rewritten from the freshly generated texture;
			// on any failure the path becomes null, so the page is never told about the splash
			// URL.
			try {
				if (File.Exists(splashTexPath))
				{
					File.Delete(splashTexPath);
				}
				Directory.CreateDirectory(Path.GetDirectoryName(splashTexPath));
				File.WriteAllBytes(splashTexPath, splashTex.EncodeToPNG());
			} catch (System.Exception ex) {
				Debug.LogWarning("Failed to save splash tex: " + ex.Message);
				splashTexPath = null;
			}

			Camera camObj = new GameObject("Cam").AddComponent<Camera>();
			// Depth 999 draws this camera above ordinary cameras while the splash is up.
			camObj.depth = 999.0f;
			camObj.backgroundColor = Color.black;
			camObj.transform.parent = splashGO.transform;
			// The legacy `GUITexture` below is drawn by a `GUILayer` on a camera, so the splash is
			// invisible without it.
			camObj.gameObject.AddComponent<GUILayer>();

			GUITexture splashRenderer = new GameObject("Tex").AddComponent<GUITexture>();
			splashRenderer.transform.parent = splashGO.transform;
			splashRenderer.color = Color.gray;
			splashRenderer.texture = splashTex;
			// `GUITexture` positions are in viewport units, so (0.5, 0.5) centres the splash.
			splashRenderer.transform.localPosition = new Vector3(0.5f, 0.5f, 0f);

			// Setup required to use remote Url in CoherentUIControllerBehaviour
			DownloadCacheEntry.SetWebBridgeResolver(DownloadCacheEntry.ResolverForRemoteUrls<UniWebBridge>());


			// Init broadcaster & conduit
			if (FindObjectOfType<SceneEventBroadcaster>() == null) {
				// Each helper behaviour follows the same pattern: it is created only when no
				// instance already exists in the loaded scenes.
				var newDGO = new GameObject("SceneEventBroadcaster", typeof(SceneEventBroadcaster));
				Debug.Log("SetupController: Created SceneEventBroadcaster", newDGO);
			}
			ARPAlertBridgeManager.InitSharedInstance();
		
			if (FindObjectOfType<JSMessageBridgeBehaviour>() == null) {
				var newDGO = new GameObject("JSMessageBridgeBehaviour", typeof(JSMessageBridgeBehaviour));
				Debug.Log("SetupController: Created JSMessageBridgeBehaviour", newDGO);
			}
			if (FindObjectOfType<SystemMessageHandlerBehaviour>() == null) {
				var newDGO = new GameObject("SystemMessageHandlerBehaviour", typeof(SystemMessageHandlerBehaviour));
				Debug.Log("SetupController: Created SystemMessageHandlerBehaviour", newDGO);
			}
			if (FindObjectOfType<CoherentFSVideoPatch>() == null) {
				var newDGO = new GameObject("CoherentFSVideoPatch", typeof(CoherentFSVideoPatch));
				Debug.Log("SetupController: Created CoherentFSVideoPatch", newDGO);
			}

			// Remove previous files
			try {
				var oldChannelDir = Path.Combine(Application.temporaryCachePath, "belmevel/channel");
				var oldSceneDir = Path.Combine(Application.temporaryCachePath, "belmevel/arp");

				if (Directory.Exists(oldChannelDir)) {
					Directory.Delete(oldChannelDir, true);
				}
				if (Directory.Exists(oldSceneDir)) {
					Directory.Delete(oldSceneDir, true);
				}
			} catch (System.Exception ex) {
				Debug.LogWarning("Failed to remove previous directories: " + ex.Message);
			}

			// Install UI Resources
			bool installFinished = false;
			// The callback ignores the install directory, skip flag and error; any completion,
			// failed or not, ends the wait below.
			var installCompleteHandler = new CoherentInstallCompleteDelegate((string cb_installDir, bool cb_skipped, string cb_error) => { installFinished = true; });
			CUIInstaller.CustomInstallDir = string.Format("{0}/uiinstall/uiresources", Application.temporaryCachePath);
			CUIInstaller.CoherentInstallCompleteEvent += installCompleteHandler;
			CUIInstaller.StartInstall(false);
			// Polls once per frame with no time limit, unlike the preloader wait further down.
			while(!installFinished) {
				yield return false;
			}
			// Unsubscribed so later install events no longer touch the captured flag.
			CUIInstaller.CoherentInstallCompleteEvent -= installCompleteHandler;
			// Done Installing UI Resources

			eRes.CoherentRootDirectory = CUIInstaller.InstallDir;

			// Get URL
			string origURL = CoherentPrefab.Page;
			if (!string.IsNullOrEmpty(origURL) && origURL.StartsWith("coui://uiresources")) {
				string installDir = Path.GetFullPath(CUIInstaller.InstallDir);
				parsedUrl = "file://" + installDir + origURL.Substring(18);
			}

			// Create Coherent UI View
			uiView = Instantiate(CoherentPrefab) as CoherentUIView;
			uiView.name = CoherentPrefab.name;
			if (!string.IsNullOrEmpty(parsedUrl)) {
				uiView.Page = parsedUrl;
			}
			Resolution newRes = DeviceInfoBridgeManager.SharedInstance.GetScreenResolution();
			// A view that sizes itself from its camera is switched to a fixed size taken from the
			// device's reported screen resolution.
			if (uiView.UseCameraDimensions) {
				uiView.UseCameraDimensions = false;
				uiView.Width = newRes.width;
				uiView.Height = newRes.height;
			}
			// Force transparent camera for coherent ui view after splash screen removed.
			if (Application.isEditor) {
				// In the editor, the view's camera is pushed above the splash camera's depth of
				// 999.
				uiView.GetComponent<Camera>().depth = 9999999f;
			}

			// The bridge must be set before polling `DocumentReady`, and every later
			// `SharedInstance` call relies on it.
			ARPCoherentControllerManager.SetCoherentBridge(CoherentBridgeManager.BridgeFor(uiView));
			while(!ARPCoherentControllerManager.SharedInstance.DocumentReady) {
				yield return false;
			}

			// This handler is never removed; page open-URL requests keep going to the browser for
			// the rest of the run.
			ARPCoherentControllerManager.SharedInstance.OpenUrlRequestEvent += delegate(string url, bool external) {
				BelmevelResources.SharedInstance.Browser.Navigate(url, external, true);
			};

			// Allow reporting of data from Landing.html to belmevel
			if (FindObjectOfType<ARPAppDiagnosticsBehaviour>() == null) {
				var newDGO = new GameObject("ARPAppDiagnosticsBehaviour", typeof(ARPAppDiagnosticsBehaviour));
				Debug.Log("SetupController: Created ARPAppDiagnosticsBehaviour", newDGO);
			}

			// Lets the page remove the splash early; it is unsubscribed only after the landing
			// page loads.
			ARPCoherentControllerManager.SharedInstance.HideInitialSplashEvent += OnHideSplashRequest;

			// Show default preview page
			string preLandPath;
			if (eRes.HasCustomPreLandingPageUI) {
				preLandPath = eRes.CustomPreLandingPageUIPath;
			}
			else {
				preLandPath = eRes.DefaultPreLandingPageUIPath;
			}

			bool preloadPageLoaded = false;
			PreloadPageLoadedDelegate preloadCB = delegate() {
				preloadPageLoaded = true;
			};
			// Subscribed before the preloader URL is set, so a load event raised right after the
			// call is not missed.
			ARPCoherentControllerManager.SharedInstance.PreloadPageLoadedEvent += preloadCB;
			ARPCoherentControllerManager.SharedInstance.PreloadPageLockRequestEvent += this.OnLockPreloadPageRequest;
			ARPCoherentControllerManager.SharedInstance.PreloadPageUnlockRequestEvent += this.OnUnlockPreloadPageRequest;

			ARPCoherentControllerManager.SharedInstance.SetPreloaderPageURL("file://" + preLandPath);

			// Failsafe in case the preloader takes too long to load
			float preloadCapTime = Time.realtimeSinceStartup + 5.0f;
			while (!preloadPageLoaded && Time.realtimeSinceStartup < preloadCapTime) {
				yield return false;
			}
			ARPCoherentControllerManager.SharedInstance.PreloadPageLoadedEvent -= preloadCB;

			if(!string.IsNullOrEmpty(splashTexPath)) {
				// The path is URI-escaped, so characters such as spaces become %20 in the file
				// URL.
				ARPCoherentControllerManager.SharedInstance.NotifySplashTexURL("file://" + System.Uri.EscapeUriString(splashTexPath));
			}

			// Removes the splash 2 seconds after the preloader is up; a hide request can remove it
			// sooner.
			DestroyGOAfterDelay(splashGO, 2.0f);


			// Download landing page. We don't care if we get data or not, keep trying
			var downloadPagesOp = RequestAndDownloadLandingPages(eRes);
			while (downloadPagesOp.MoveNext()) {
				yield return false;
			}

			// Unload unused assets (e.g. converted images) for more space
			var resUnloadOp = Resources.UnloadUnusedAssets();
			while (!resUnloadOp.isDone) {
				yield return false;
			}

			// Load next scene
			if (!string.IsNullOrEmpty(CustomNextLevelName)) {
				// Loaded additively, so this scene, the UI view and this behaviour stay alive.
				SceneManager.LoadScene(CustomNextLevelName, LoadSceneMode.Additive);
			}
			else {
				SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1, LoadSceneMode.Additive);
			}

			// Make sure new scene is loaded before continuing
			yield return false;
			FindObjectOfType<SceneEventBroadcaster>().RefreshListeners();

			// Hide custom loading screen if it has been enabled while new display shows
			while (preloadPageLocked) {
				yield return false;
			}
			// After this, lock and unlock requests no longer change the flag.
			ARPCoherentControllerManager.SharedInstance.PreloadPageLockRequestEvent -= this.OnLockPreloadPageRequest;
			ARPCoherentControllerManager.SharedInstance.PreloadPageUnlockRequestEvent -= this.OnUnlockPreloadPageRequest;

			// Show landing page
			string landingPath;
			if (eRes.HasCustomLandingPageUI) {
				landingPath = eRes.CustomLandingPageUIPath;
			}
			else {
				landingPath = eRes.DefaultLandingPageUIPath;
			}

			bool landingPageLoaded = false;
			LandingPageLoadedDelegate landingLoadCB = delegate() {
				landingPageLoaded = true;
			};
			ARPCoherentControllerManager.SharedInstance.LandingPageLoadedEvent += landingLoadCB;
			ARPCoherentControllerManager.SharedInstance.SetLandingPageURL("file://" + landingPath);

			// Waits with no time limit for the landing page's load event.
			while(!landingPageLoaded) {
				yield return false;
			}
			ARPCoherentControllerManager.SharedInstance.LandingPageLoadedEvent -= landingLoadCB;

			// Removes the splash at once if neither the delay nor a hide request has removed it
			// yet.
			DestroyGOAfterDelay(splashGO, 0.0f);

			ARPCoherentControllerManager.SharedInstance.HideInitialSplashEvent -= OnHideSplashRequest;
		}

		/// <summary>
		/// Repeats refresh and download until nothing more is needed, then sets up analytics and
		/// the Vuforia API key; every exit path reaches the code after the loop.
		/// </summary>
		IEnumerator RequestAndDownloadLandingPages(BelmevelResources eRes) {
			ILandingPageRefreshVuforiaCfg vuforiaCfg = null;
			bool refreshSuccess;
			bool analyticsInited;
			AnalyticsConfig[] cACfgs;
			AnalyticsConfig[] eACfgs;

			while (true) {
				refreshSuccess = false;
				analyticsInited = false;
				cACfgs = null;
				eACfgs = null;
				// True only when no default or custom landing page UI exists locally, which makes
				// failures retry instead of giving up.
				bool landingPageDlRequired = !eRes.HasDefaultLandingPageUI && !eRes.HasCustomLandingPageUI;

				// Refresh delay
				var refreshDelayOp = WaitForDelay(RetryRefreshDuration);

				// Refresh
				var refreshOp = new LandingPageRefreshOp(ARPAuthHelper.AuthPrefs);

				ARPCoherentControllerManager.SharedInstance.NotifyPageRequestProcessStarted();

				// Progress is reported to the page once per frame while the refresh runs.
				while(refreshOp.MoveNext()) {
					ARPCoherentControllerManager.SharedInstance.NotifyPageRequestProcessProgress(refreshOp.Progress);
					yield return false;
				}

				var refreshResponse = refreshOp.Response;
				var pageInfo = (refreshResponse != null) ? refreshResponse.PageInfo : null;
				// The Vuforia config is kept even when the refresh counts as failed.
				vuforiaCfg = (refreshResponse != null) ? refreshResponse.VuforiaCfg : null;
				refreshSuccess = (refreshOp.Exception == null) && (refreshResponse != null) && (pageInfo != null);

				// With a local landing page present, a failed refresh ends the loop with analytics
				// not yet set up, so the code after the loop falls back to previous configs.
				if (!refreshSuccess) {
					// If the refresh failed and we don't need to download a custom page then we can skip this
					// However, if custom page required then we need to wait/retry
					if (!landingPageDlRequired) {
						ARPCoherentControllerManager.SharedInstance.NotifyPageRequestProcessSuccess(false);
						break;
					} else {
						ARPCoherentControllerManager.SharedInstance.NotifyPageRequestProcessFailed("Failed to connect to server.");

						// Wait for the refresh-delay
						while (refreshDelayOp.MoveNext()) {
							yield return false;
						}

						continue;
					}					
				}

				// Reached on every pass that gets page info, so a retried pass sets up analytics
				// again.
				cACfgs = pageInfo.ClientAnalyticConfigs;
				eACfgs = pageInfo.BelmevelAnalyticConfigs;
				InitAnalytics(cACfgs, eACfgs, refreshSuccess);
				analyticsInited = true;

				// If we need to show a landing page we check to make sure one is provided
				if (landingPageDlRequired && pageInfo.LandingPageCacheInfo == null) {
					ARPCoherentControllerManager.SharedInstance.NotifyPageRequestProcessFailed("Failed to get latest ui from server");

					// Wait for the refresh-delay
					while (refreshDelayOp.MoveNext()) {
						yield return false;
					}

					continue;
				}
				else {
					// Clear any old files while we're at it
					if (pageInfo.ShouldClearCustomPrelandingPage) {
						eRes.PageDB.ClearPreLandingPageFiles();
					}
					if (pageInfo.ShouldClearCustomLandingPage) {
						eRes.PageDB.ClearLandingPageFiles();
					}

					// Download the landing page data
					BelmevelPageCacheInfo landingInfo = pageInfo.LandingPageCacheInfo;
					BelmevelPageCacheInfo prelandingInfo = pageInfo.PrelandingPageCacheInfo;

					// First determine if any of the pages need to be downloaded
					bool downloadRequired = true;
					// No download is needed when the server sends neither landing nor pre-landing
					// page info.
					if (downloadRequired) {
						if(landingInfo == null && prelandingInfo == null) {
							downloadRequired = false;
						}
					}
					if (downloadRequired) {
						bool allUpToDate = true;
						// A missing last-modified time is replaced with `DateTime.MaxValue` before
						// the check; once one page is stale, the pre-landing check is skipped.
						if(landingInfo != null && !eRes.LandingPageIsUpToDate(landingInfo.LastModifiedTime ?? System.DateTime.MaxValue)) {
							allUpToDate = false;
						}
						if (allUpToDate && prelandingInfo != null && !eRes.PreLandingPageIsUpToDate(prelandingInfo.LastModifiedTime ?? System.DateTime.MaxValue)) {
							allUpToDate = false;
						}
						if(allUpToDate) {
							downloadRequired = false;
						}
					}
					// True tells the page that a download follows.
					ARPCoherentControllerManager.SharedInstance.NotifyPageRequestProcessSuccess(downloadRequired);

					if (downloadRequired) {
						LandingPageDLOp dlOp = new LandingPageDLOp(eRes.PageDB, prelandingInfo, landingInfo);

						// Allow users to add downloads; first party hook
						if(PageDownloadOpStartedEvent != null) {
							PageDownloadOpStartedEvent(dlOp);
						}

						ARPCoherentControllerManager.SharedInstance.NotifyPageDownloadProcessStarted();

						while(dlOp.MoveNext()) {
							ARPCoherentControllerManager.SharedInstance.NotifyPageDownloadProcessProgress(dlOp.Progress);
							yield return false;
						}
						if (PageDownloadOpFinishedEvent != null) {
							PageDownloadOpFinishedEvent(dlOp);
						}

						// Check for success
						if (!string.IsNullOrEmpty(dlOp.Error)) {
							ARPCoherentControllerManager.SharedInstance.NotifyPageDownloadProcessFailed(dlOp.Error);
						}
						else {
							ARPCoherentControllerManager.SharedInstance.NotifyPageDownloadProcessSuccess();
						}
					}

					// Finishes when a local page already existed or the download produced a custom
					// landing page UI; otherwise it waits and retries.
					if (!landingPageDlRequired || eRes.HasCustomLandingPageUI) {
						// We're done; we have everything we need
						break;
					}
					else {
						// We failed to download new data
						ARPCoherentControllerManager.SharedInstance.NotifyPageDownloadProcessFailed("Failed to download latest ui from server");
					
						// Wait for the refresh-delay
						while (refreshDelayOp.MoveNext()) {
							yield return false;
						}
					}
				}
			}

			// Set up only on the early-break path, with null configs and `refreshSuccess` false,
			// so previous or default configs are used.
			if (!analyticsInited) {
				InitAnalytics(cACfgs, eACfgs, refreshSuccess);
			}
			string storedAPIKey = eRes.Prefs.VuforiaAPIKey;
			string foundAPIKey = storedAPIKey;
			if (vuforiaCfg != null) {
				// A null key from the server becomes an empty string; prefs are written only when
				// it differs from the stored key, and without a config the stored key is used.
				string newAPIKey = vuforiaCfg.APIKey ?? string.Empty;
				if (newAPIKey != storedAPIKey) {
					eRes.Prefs.VuforiaAPIKey = newAPIKey;
					foundAPIKey = newAPIKey;
				}
			}
			QCARHelper.ApiKey = foundAPIKey;
		}

		// Better safe than sorry
		void DestroyGOAfterDelay(GameObject go, float delay) {
			if (go == null) {
				return;
			}

			if (delay > 0f) {
				StartCoroutine(PerformDestroyGOAfterDelay(go, delay));
			}
			else {
				PerformDestroyObject(go, true);
			}
		}

		IEnumerator PerformDestroyGOAfterDelay(GameObject go, float delay) {
			yield return new WaitForSeconds(delay);
			// Checked again because a hide request may have destroyed the object during the wait.
			if (go != null) {
				PerformDestroyObject(go, true);
			}
		}

		void PerformDestroyObject(Object obj, bool unloadUnusedResources) {
			if (obj != null) {
				Destroy(obj);
				if (unloadUnusedResources) {
					// Starts unloading unused assets without waiting for it to finish.
					Resources.UnloadUnusedAssets();
				}
			}
		}

		IEnumerator WaitForDelay(float delay) {
			if (delay <= 0f) {
				yield break;
			}
			// Uses real time, so the delay is unaffected by `Time.timeScale`.
			float tmpTime = Time.realtimeSinceStartup + delay;
			while (Time.realtimeSinceStartup < tmpTime) {
				yield return false;
			}
		}

		/// <summary>
		/// For each config set, an empty or null array falls back to the previous configs only when
		/// the refresh failed, and otherwise to the defaults. For example, an empty array with
		/// `refreshSuccess` true goes straight to the defaults. A non-empty array keeps its configs
		/// but fills any null `Checklist` with the default checklist, changing the passed objects.
		/// Both sets then go to the loggers and a session starts.
		/// </summary>
		void InitAnalytics(AnalyticsConfig[] cACfgs, AnalyticsConfig[] eACfgs, bool refreshSuccess) {
			// If failsafes and no default
			if(cACfgs == null || cACfgs.Length == 0) {
				cACfgs = (!refreshSuccess ? ARPlatformAnalytics.SharedInstance.GetPreviousClientAnalyticConfigs() : null);
				if (cACfgs == null) {
					cACfgs = ARPlatformAnalytics.SharedInstance.GetDefaultClientAnalyticConfigs(true);
				}
			}
			else {
				foreach (var config in cACfgs) {
					if (config.Checklist == null) {
						config.Checklist = ARPlatformAnalytics.SharedInstance.GetDefaultClientAnalyticChecklist();
					}
				}
			}

			if (eACfgs == null || eACfgs.Length == 0) {
				eACfgs = (!refreshSuccess ? ARPlatformAnalytics.SharedInstance.GetPreviousBelmevelAnalyticConfigs() : null);
				if(eACfgs == null) {
					eACfgs = ARPlatformAnalytics.SharedInstance.GetDefaultBelmevelAnalyticConfigs(true);
				}
			}
			else {
				foreach (var config in eACfgs) {
					if (config.Checklist == null) {
						config.Checklist = ARPlatformAnalytics.SharedInstance.GetDefaultBelmevelAnalyticChecklist();
					}
				}
			}

			ARPlatformAnalytics.SharedInstance.InitLoggers(cACfgs, eACfgs);
			ARPlatformAnalytics.SharedInstance.StartSession();
		}

		void OnHideSplashRequest() {
			DestroyGOAfterDelay(splashGO, 0f);
		}

		void OnLockPreloadPageRequest() {
			preloadPageLocked = true;
		}

		void OnUnlockPreloadPageRequest() {
			preloadPageLocked = false;
		}
	}
}
