/*
 * Wraps a caller-supplied unload enumerator as this operation's current step and also reports
 * which scene content the operation unloads.
 */
using UnityEngine;
using System.Collections;
using eldalio.Operations;

namespace Zenvoro.Content.ARP
{
    public class BasicContentUnloadOp : SimpleOperation<IContentUnloadOp>, IContentUnloadOp
    {
        private ISceneContent content;

        public BasicContentUnloadOp(ISceneContent content, IEnumerator unloadLogic) : base()
        {
            this.content = content;
            this.curOp = unloadLogic;
        }

        #region IContentUnloadOp
        public ISceneContent Content
        {
            get { return content; }
        }
        #endregion
    }
}
