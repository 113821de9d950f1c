/*
 * A video that supplies a texture and whether to flip it.
 */
using UnityEngine;

namespace Zenvoro.Content.Video
{
  public interface I3DVideo : IVideo, IVideoStatus{
  	Texture VideoTexture { get; set; }

  	bool TextureFlipX { get; }

  	bool TextureFlipY { get; }
  }
}
