/*
 * Holds a manifest's name, version number and platform; SetName does the same as setting Name.
 */
using System;

namespace Zenvoro.Content.ARP
{
  public class ARPManifestInfo : IARPManifestInfo {
    public ARPManifestInfo () {
    }

    public string Name { get; set; }

    public int Version { get; set; }

    public ContentPlatform Platform { get; set; }

    public void SetName (string name) {
      Name = name;
    }
  }
}
