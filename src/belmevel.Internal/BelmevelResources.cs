/*
 * Creates each app service lazily and caches one instance of it. Also works out where the landing
 * and pre-landing HTML lives: a downloaded copy in the page cache, or a default under
 * CoherentRootDirectory. The UpToDate checks pass only when downloaded files exist and the page
 * cache judges them current for the given time.
 */
using System;
using System.IO;
using UnityEngine;
using Brilarex.Utils;

namespace belmevel.Internal {
    // The app's shared resources: prefs, browser, gallery, the caches and the pages, and the folder
    // the UI resources were installed in, where the default (pre-)landing pages are.
    public class BelmevelResources : IBelmevelResources
    {
        /// <summary>
        /// Created on the first SharedInstance read, with no locking.
        /// </summary>
        static BelmevelResources cachedInstance;

        public static BelmevelResources SharedInstance
        {
            get
            {
                if (cachedInstance == null)
                {
                    cachedInstance = new BelmevelResources();
                }
                return cachedInstance;
            }
        }

        IBelmevelPrefs prefs;
        IBelmevelBrowser browser;
        IGalleryDB galleryBridge;
        ISyncUtil syncUtil;
        IMaterialHelper materialHelper;
        BelmevelPageBridge pageDB;

        public IBelmevelPrefs Prefs
        {
            get { return prefs ?? (prefs = new BelmevelPrefs()); }
        }

        public IBelmevelBrowser Browser
        {
            get { return browser ?? (browser = new BelmevelBrowser()); }
        }

        public IGalleryDB GalleryBridge
        {
            // The gallery root is temporaryCachePath/data, and GalleryDB stores its records under
            // a "gallery" folder inside it.
            get { return galleryBridge ?? (galleryBridge = new GalleryDB(Application.temporaryCachePath + "/data")); }
        }

        public ISyncUtil SyncUtil
        {
            get { return syncUtil ?? (syncUtil = new SyncUtil()); }
        }

        public IMaterialHelper MaterialHelper
        {
            get { return materialHelper ?? (materialHelper = new MaterialHelper()); }
        }

        public BelmevelPageBridge PageDB
        {
            get { return pageDB ?? (pageDB = new BelmevelPageBridge()); }
        }

        /// <summary>
        /// Should be set before the Default paths are read. If it is null, string concatenation
        /// gives "/landing/default.html".
        /// </summary>
        public string CoherentRootDirectory { get; set; }

        public Texture2D GenerateSplashTex()
        {
            return SplashHelper.GenerateSplashTex();
        }

        public string CustomSplashTexPath
        {
            // Only a path; nothing in this class writes the file.
            get { return Application.temporaryCachePath + "/splash/splash.png"; }
        }

        public bool LandingPageIsUpToDate(DateTime lastModifiedTime)
        {
            // The && short-circuits, so the cache time is not checked when there are no
            // landing-page files.
            return HasCustomLandingPageUI && PageDB.CacheTimeIsUpToDate(PageDB.GetLandingPageID(), lastModifiedTime);
        }

        public bool HasCustomLandingPageUI
        {
            get { return PageDB.HasLandingPageFiles(); }
        }

        public string CustomLandingPageUIPath
        {
            get { return PageDB.GetLandingPageDir() + "/default.html"; }
        }

        public bool HasDefaultLandingPageUI
        {
            // Checks the disk on every read; nothing is cached.
            get { return File.Exists(DefaultLandingPageUIPath); }
        }

        public string DefaultLandingPageUIPath
        {
            get { return CoherentRootDirectory + "/landing/default.html"; }
        }

        public bool PreLandingPageIsUpToDate(DateTime lastModifiedTime)
        {
            // Same rule as LandingPageIsUpToDate, applied to the pre-landing page ID.
            return HasCustomPreLandingPageUI && PageDB.CacheTimeIsUpToDate(PageDB.GetPreLandingPageID(), lastModifiedTime);
        }

        public bool HasCustomPreLandingPageUI
        {
            get { return PageDB.HasPreLandingPageFiles(); }
        }

        public string CustomPreLandingPageUIPath
        {
            get { return PageDB.GetPreLandingPageDir() + "/default.html"; }
        }

        public bool HasDefaultPreLandingPageUI
        {
            get { return File.Exists(DefaultPreLandingPageUIPath); }
        }

        public string DefaultPreLandingPageUIPath
        {
            get { return CoherentRootDirectory + "/prelanding/default.html"; }
        }
    }
}
