/*
 * Recursively loads a content tree. Each child config is loaded in order by its own
 * SceneContentLoadOp, and then ARPLoadOpFactory is asked for a type-specific operation given this
 * config and the loaded children. That operation is driven to completion, its result must be a
 * SceneContent, and the children are then attached to it in config order. Progress is split into
 * one equal step per child plus one for this node.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

using eldalio.Operations;
using Zenvoro.Content.ARP;

namespace Zenvoro.Content
{
    public class SceneContentLoadOp : SimpleOperation<SceneContentLoadOp>, IContentLoadOp, ISceneContentLoadOp
    { 
        private IContentConfig config = null;
        
        private SceneContent loadedContent = null;

        #region IContentLoadOp
        /// <summary>
        /// The interface view returns the same object as the typed property below.
        /// </summary>
        ISceneContent IContentLoadOp.LoadedContent
        {
            get { return LoadedContent; }
        }

        public ContentType LoaderType
        {
            get;
            private set;
        }

        public IContentConfig Config
        {
            get { return config; }
        }

        public SceneContent LoadedContent
        {
            get { return loadedContent; }
        }

        #endregion


        public SceneContentLoadOp(IContentConfig config)
            : base()
        {
            Init(config);
        }

        
        private void Init(IContentConfig wConfig)
        {
            config = wConfig;
            // A null config is recorded as Unknown, and the load itself fails on the first step.
            LoaderType = (wConfig == null ? ContentType.Unknown : wConfig.Type);

            curOp = LoadEnumerator();
        }

        private IEnumerator LoadEnumerator()
        {
            // validate
            if (config == null)
            {
                throw new Exception("SceneContentLoadOp: appears that no config was provided to load");
            }
            
            IContentConfig[] children = config.ChildConfigs;

            float progressStep = 1f;
            int numChildren = (children == null ? 0 : children.Length);
            SceneContent[] loadedChildren = (numChildren <= 0 ? null : new SceneContent[numChildren]);
            if (numChildren > 0)
            {
                // Example: 3 children give steps of 0.25, and child 1 at half done reports (1 +
                // 0.5) × 0.25 = 0.375.
                progressStep = 1f / (numChildren + 1);
                for(int i = 0; i < numChildren; i++)
                {
                    SceneContentLoadOp curLoadOp = new SceneContentLoadOp(children[i]);
                    while (!curLoadOp.IsDone)
                    {
                        // A false MoveNext means the child has finished stepping; its exception is
                        // checked on every pass so that a failure stops the whole load at once.
                        if (curLoadOp.MoveNext())
                        {
                            yield return false;
                        }
                        if (curLoadOp.Exception != null)
                        {
                            throw new Exception(
                                GenerateExceptionPrefix() + "failed to load child: " + i + " '" + children[i].Name + "'",
                                curLoadOp.Exception);
                        }
                        
                        curProgress = (i + curLoadOp.Progress) * progressStep;
                    }

                    loadedChildren[i] = curLoadOp.LoadedContent;
                }
                curProgress = numChildren * progressStep;
            }

            // time to create ourselves
            IContentLoadOp loadOp = ARPLoadOpFactory.LoaderForMap(config, loadedChildren);
            if (loadOp == null)
            {
                throw new Exception(GenerateExceptionPrefix() + "failed to find load op");
            }

            while (!loadOp.IsDone)
            {
                // Progress advances only on steps that report more work; the last step leaves it
                // where it was.
                if (loadOp.MoveNext())
                {
                    // some progress might have been made while we wait
                    curProgress = (numChildren + loadOp.Progress) * progressStep;

                    yield return false;
                }
            }
            

            // #4 all done, create the scene content!
            SceneContent fndContent = loadOp.LoadedContent as SceneContent;
            Exception loadEx = null;
            // An exception from the loader and a result that is not a SceneContent both end up
            // wrapped under the same prefixed "failed load" exception.
            if (loadOp.Exception != null)
            {
                loadEx = new Exception("Failed to load\nDid manage to load " + numChildren + " children",
                    loadOp.Exception);
            }
            else if (fndContent == null)
            {
                loadEx = new Exception("Failed to get scene content, was wrong type: " + (loadOp.LoadedContent == null ? "null" : loadOp.LoadedContent.GetType().ToString())
                    + "\nDid manage to load " + numChildren + " children");
            }
            if (loadEx != null)
            {
                throw new Exception(GenerateExceptionPrefix() + "failed load", loadEx);
            }

            if (loadedChildren != null)
            {
                // Children are attached only after the parent content exists, in the same order as
                // the child configs.
                for (int i = 0; i < loadedChildren.Length; i++)
                {
                    SceneContent child = loadedChildren[i];

                    fndContent.AddChild(child);
                }
            }

            loadedContent = fndContent;
        }

        /// <summary>
        /// Prefix used on every error message so nested failures name the config, or NULL when
        /// there is none.
        /// </summary>
        private string GenerateExceptionPrefix()
        {
            return "SceneContentLoadOp: '" 
                + (config == null ? "NULL" : config.Name) + "' ";
        }
    }
}
