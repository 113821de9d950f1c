/*
 * Generic event handler whose sender is a ThreeDInputWatcher and whose arguments derive from
 * EventArgs.
 */
using System;

namespace belmevel.Internal
{
    public delegate void ThreeDInputWatcherDelegate<TEventArgs>(
        ThreeDInputWatcher sender,
        TEventArgs args
    ) where TEventArgs : EventArgs;
}
