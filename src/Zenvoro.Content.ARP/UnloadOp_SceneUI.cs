/*
 * Checks that the given content is scene UI content, then tells the shared
 * ARPCoherentControllerManager to unload its scene UI, finishing in one step.
 */
using UnityEngine;
using System.Collections;
using System;
using Zenvoro.Coherent;
using eldalio.Operations;

namespace Zenvoro.Content.ARP
{
    public class UnloadOp_SceneUI : SimpleOperation<IContentUnloadOp_SceneUI>, IContentUnloadOp, IContentUnloadOp_SceneUI
    {
        public UnloadOp_SceneUI(ISceneContent content)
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
            ISceneContent_SceneUI csc = content as ISceneContent_SceneUI;

            if (content == null)
            {
                throw new Exception("No content provided to unload.");
            }
            if (csc == null)
            {
                throw new Exception("Scene Content does not appear to be a scene ui object.");
            }

            // The content itself is not passed on; the manager unloads its current scene UI.
            ARPCoherentControllerManager.SharedInstance.UnloadARPUI();

			yield break;
        }
    }
}
