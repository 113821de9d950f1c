/*
 * Links one material to a texture with a scale and an offset.
 */
using UnityEngine;

namespace Zenvoro.Content.Video
{
  public interface IMaterialTextureMap {

  	Material Mat { get; set; }

  	Texture Tex { get; set; }

  	Vector2 TexScale { get; set; }

  	Vector2 TexOffset { get; set; }
  }
}
