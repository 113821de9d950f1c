/*
 * Wraps any content type T with a parameterless constructor as content load and unload operations.
 * LoadOp creates a new T and returns a Loader that calls Load with the config on its first step.
 * UnloadOp casts the given content to T and returns an Unloader that calls Unload on it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvoro.Content.ARP {
    public class SceneContentLoadable<T> where T : class, ISceneContentLoadable, ISceneContent, new() {
	    private class Loader : eldalio.Operations.SimpleOperation<IContentLoadOp>, IContentLoadOp {
            private T content;
            private IContentConfig config;
            private bool loaded;

            public Loader(T content, IContentConfig config) {
                this.content = content;
                this.config = config;
                this.curOp = LoadOp();
            }

            private IEnumerator LoadOp() {
                // Load runs in full on the first MoveNext, followed by a single yield.
                this.content.Load(this.config); //this doesn't support any async loading.
                this.loaded = true;
                yield return false;
            }

            public ContentType LoaderType {
                // Reports Unknown whatever T is.
                get { return ContentType.Unknown; }
            }

            public IContentConfig Config {
                get { return this.config; }
            }

            public ISceneContent LoadedContent {
                // Null until the load step has run.
                get { return this.loaded ? this.content : null; }
            }
        }

        private class Unloader : eldalio.Operations.SimpleOperation<IContentUnloadOp>, IContentUnloadOp {
            private T content;
            
            public Unloader(T content) {
                this.content = content;
                this.curOp = UnloadOp();
            }

            private IEnumerator UnloadOp() {
                // If the content given to UnloadOp is not a T, the cast yields null and this
                // operation finishes without doing anything.
                if (this.content != null) {
                    this.content.Unload();
                    yield return false;
                }
            }
        }

        public static IContentLoadOp LoadOp(IContentConfig config) {
            var customCont = new T();
            return new SceneContentLoadable<T>.Loader(customCont, config);
        }

        public static IContentUnloadOp UnloadOp(ISceneContent sc) {
            var customCont = sc as T;
            return new SceneContentLoadable<T>.Unloader(customCont);
        }
    }
}
