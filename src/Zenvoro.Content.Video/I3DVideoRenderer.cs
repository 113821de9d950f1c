/*
 * Keeps a list of material-texture maps alongside the materials they target.
 */
using UnityEngine;

namespace Zenvoro.Content.Video
{
  public interface I3DVideoRenderer {
  	IMaterialTextureMap[] MaterialMaps { get; set; }

  	Material[] Materials { get; }

  	void AddMap(IMaterialTextureMap map);

  	void RemoveMap(IMaterialTextureMap map);

  	void ClearMaps();
  }
}
