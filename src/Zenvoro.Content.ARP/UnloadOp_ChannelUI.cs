/*
 * Checks that the given content is channel UI content, then tells the shared
 * ARPCoherentControllerManager to unload its channel UI, finishing in one step.
 */
using UnityEngine;
using System.Collections;
using System;
using Zenvoro.Coherent;
using eldalio.Operations;

namespace Zenvoro.Content.ARP
{
    public class UnloadOp_ChannelUI : SimpleOperation<IContentUnloadOp_ChannelUI>, IContentUnloadOp, IContentUnloadOp_ChannelUI
    {
        public UnloadOp_ChannelUI(ISceneContent content)
            : base()
        {
            Init(content);
        }

        private void Init(ISceneContent content)
        {
            curOp = ContentUnloadEnumerator(content);
        }

        private IEnumerator ContentUnloadEnumerator(ISceneContent content)
        {
            // Both checks run on the first MoveNext; null content gets the first message, and
            // content of another type gets the second.
            ISceneContent_ChannelUI csc = content as ISceneContent_ChannelUI;

            if (content == null)
            {
                throw new Exception("No content provided to unload.");
            }
            if (csc == null)
            {
                throw new Exception("Scene Content does not appear to be an channel ui object.");
            }

            // The content itself is not passed on; the manager unloads its current channel UI.
            ARPCoherentControllerManager.SharedInstance.UnloadChannelUI();

			yield break;
        }
    }
}
