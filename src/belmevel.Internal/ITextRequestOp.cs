/*
 * A steppable, disposable request operation that keeps the URL it targets and the text of the
 * response.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using eldalio.Misc;

namespace belmevel.Internal
{
    public interface ITextRequestOp : System.Collections.IEnumerator, System.IDisposable, eldalio.Operations.ICompletionChecker, eldalio.Operations.ISimpleOp
    {
        string URL
            { get; }
        string ResponseText
            { get; }
    }
}
