/*
 * A video whose internal state is refreshed by explicit calls.
 */
using UnityEngine;

namespace Zenvoro.Content.Video
{
  public interface IVideoController : IVideo, IVideoStatus {
    void UpdateInternalState();
  }
}
