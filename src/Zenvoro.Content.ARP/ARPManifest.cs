/*
 * Collects a manifest's version info, content configs and view configs, which the Set and Add
 * calls fill and the getters read back as arrays. SetBaseDirectory walks every content config
 * tree, including the data set and overlay configs of Vuforia view configs, and passes the
 * directory to each config that is an IContentConfigModifier. Configs added after that call are
 * not touched by it. ContentName falls back to the version info's name.
 */
using System;
using System.Collections.Generic;

namespace Zenvoro.Content.ARP
{
  public class ARPManifest : IARPManifest {
    protected IARPManifestInfo versionInfo;
    protected string contentName;
    /// <summary>
    /// Kept in the order added; the getters return copies, so callers cannot change these lists
    /// through them.
    /// </summary>
    protected List<IContentConfig> contentConfigs = new List<IContentConfig>();
    protected List<IViewConfig> viewConfigs = new List<IViewConfig>();

    public ARPManifest () {
    }

    public void SetVersionInfo (IARPManifestInfo info) {
      versionInfo = info;
    }

    public void AddContentConfig (IContentConfig config) {
      contentConfigs.Add( config );
    }

    public void AddViewConfig (IViewConfig config) {
      viewConfigs.Add( config );
    }

    #region IARPManifest implementation

    public IARPManifestInfo VersionInfo {
      get{ return versionInfo; }
    }

    /// <summary>
    /// Sets the directory that the relative paths of every content config are read against:
    /// the content configs, their children, and the configs the view configs hold.
    /// </summary>
    public void SetBaseDirectory (string toDir) {
      foreach (IContentConfig config in contentConfigs) {
        SetBaseDirectory( config, toDir );
      }

      foreach (IViewConfig config in viewConfigs) {
        // Only Vuforia view configs carry content configs here; other view config types are
        // skipped.
        IViewConfig_Vuforia vuforiaConfig = config as IViewConfig_Vuforia;
        if (vuforiaConfig != null) {
          foreach (IContentConfig dataSetConfig in vuforiaConfig.DataSetConfigs) {
            SetBaseDirectory( dataSetConfig, toDir );
          }
          // OverlayConfig may be null; the static overload returns early on null.
          SetBaseDirectory( vuforiaConfig.OverlayConfig, toDir );
        }
      }
    }

    public void SetContentName (string contentName) {
      this.contentName = contentName;
    }
    #endregion

    #region IContentManifest implementation

    /// <summary>
    /// The name set, else the manifest's own name.
    /// </summary>
    public string ContentName {
      get {
        // Example: a content name of "" with version info named "Demo" gives "Demo"; without
        // version info it gives "", or null if never set.
        if (!String.IsNullOrEmpty( contentName ) || versionInfo == null)
          return contentName;

        return versionInfo.Name;
      }
    }

    public IContentConfig[] GetAllContentConfigs () {
      return contentConfigs.ToArray();
    }

    public IContentConfig[] GetAllContentConfigs (ContentType ofType) {
      // Gives an empty array when no config matches.
      return contentConfigs.FindAll( (IContentConfig c) => c.Type == ofType ).ToArray();
    }

    public IViewConfig[] GetAllViewConfigs () {
      return viewConfigs.ToArray();
    }
    #endregion

    /// <summary>
    /// Depth first, the config itself before each of its children; a config that is not a modifier
    /// still has its children visited.
    /// </summary>
    static void SetBaseDirectory (IContentConfig config, string toDir) {
      if (config == null)
        return;

      IContentConfigModifier modifier = config as IContentConfigModifier;
      if (modifier != null)
        modifier.SetBaseDirectory( toDir );

      foreach (IContentConfig child in config.ChildConfigs) {
        SetBaseDirectory( child, toDir );
      }
    }
  }
}
