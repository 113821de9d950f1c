/*
 * Callback that takes the current look-at Transform and returns the Transform to use.
 */
using UnityEngine;

namespace belmevel.Internal
{
    public delegate Transform UpdateLookAtTransformLogic(Transform currentT);
}
