using System;

namespace Zenvoro.Content.ARP
{
  /// <summary>
  /// What an app build is: its platform, its ARP version and build number (-1 if unknown), and its Unity version.
  /// </summary>
  public class ARPAppInfo : IARPAppInfo {
    protected ContentPlatform platform;
    protected IMajMinBuildInfo arpVersion;
    protected int arpBuildNumber;
    protected IMajMinBuildInfo unityVersion;

    /// <summary>
    /// Nothing is checked here: null versions are stored and returned as they are.
    /// </summary>
    public ARPAppInfo (ContentPlatform platform, IMajMinBuildInfo arpVersion, int arpBuildNumber, IMajMinBuildInfo unityVersion) {
      this.platform = platform;
      this.arpVersion = arpVersion;
      this.arpBuildNumber = arpBuildNumber;
      this.unityVersion = unityVersion;
    }

    /// <summary>
    /// A build handles exactly one platform, so this is true only for the platform it was made
    /// with.
    /// </summary>
    public bool CanHandlePlatform (ContentPlatform platform) {
      return platform == this.platform;
    }

    public ContentPlatform GetPrimaryPlatform () {
      return platform;
    }

    public IMajMinBuildInfo GetPrimaryARPVersion () {
      return arpVersion;
    }

    public int GetARPBuildNumber () {
      return arpBuildNumber;
    }

    public IMajMinBuildInfo GetUnityVersion () {
      return unityVersion;
    }
  }
}
