/*
 * Fills a caller-supplied controller state object and takes pause and resume notices.
 */
using UnityEngine;

namespace Gvr.Internal
{
  internal interface IControllerProvider {
    void OnPause();

    void OnResume();

    void ReadState(ControllerState outState);
  }
}
