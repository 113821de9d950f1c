/*
 * Groups preferences, the browser, the gallery store, the sync helper, the material helper and
 * page paths behind one object. For both the landing page and the pre-landing page it offers an
 * up-to-date check against a modification time, along with flags and paths for a custom UI and a
 * default UI.
 */
using System;
using UnityEngine;

namespace belmevel.Internal
{
    public interface IBelmevelResources
    {
        IBelmevelPrefs Prefs
            { get; }
        IBelmevelBrowser Browser
            { get; }
        IGalleryDB GalleryBridge
            { get; }
        ISyncUtil SyncUtil
            { get; }
        IMaterialHelper MaterialHelper
            { get; }
        string CoherentRootDirectory
            { get; }
        /// <summary>
        /// Takes a non-nullable DateTime, so a caller holding the nullable LastModifiedTime of a
        /// page cache info must unwrap it first.
        /// </summary>
        bool LandingPageIsUpToDate(DateTime lastModifiedTime);
        bool HasCustomLandingPageUI
            { get; }
        string CustomLandingPageUIPath
            { get; }
        bool HasDefaultLandingPageUI
            { get; }
        string DefaultLandingPageUIPath
            { get; }
        bool PreLandingPageIsUpToDate(DateTime lastModifiedTime);
        bool HasCustomPreLandingPageUI
            { get; }
        string CustomPreLandingPageUIPath
            { get; }
        bool HasDefaultPreLandingPageUI
            { get; }
        string DefaultPreLandingPageUIPath
            { get; }
    }
}
