/*
 * Describes the result of a landing page refresh: whether the page request succeeded, the page
 * details and an API key configuration. The page details hold two sets of analytics configs, cache
 * info for both pages, flags for clearing each custom page and a download-required flag.
 */
using UnityEngine;


using Zenvoro.Content.ARP;

namespace belmevel.Internal
{
    public interface ILandingPageRefreshVuforiaCfg
    {
        string APIKey
            { get; }
    }

    public interface ILandingPageRefreshPageInfo
    {
        AnalyticsConfig[] BelmevelAnalyticConfigs
            { get; }
        AnalyticsConfig[] ClientAnalyticConfigs
            { get; }
        BelmevelPageCacheInfo LandingPageCacheInfo
            { get; }
        BelmevelPageCacheInfo PrelandingPageCacheInfo
            { get; }
        bool ShouldClearCustomLandingPage
            { get; }
        bool ShouldClearCustomPrelandingPage
            { get; }
        bool DownloadRequired
            { get; }
    }

    public interface ILandingPageRefreshResponse
    {
        bool PageJSONRequestSucceeded
            { get; }
        ILandingPageRefreshPageInfo PageInfo
            { get; }
        ILandingPageRefreshVuforiaCfg VuforiaCfg
            { get; }
    }
}
