/*
 * A steppable, disposable operation that refreshes landing page data and exposes its result as
 * Response.
 */
using System;

using eldalio.Misc;
using eldalio.Operations;

using belmevel.Internal;

namespace belmevel.Internal
{
    public interface ILandingPageRefreshOp : System.Collections.IEnumerator, System.IDisposable, ICompletionChecker, ISimpleOp
    {
        ILandingPageRefreshResponse Response
            { get; }
    }
}
