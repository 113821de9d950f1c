using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvoro.Content.ARP {
    public class SceneContentLoadable<T> where T : class, ISceneContentLoadable, ISceneContent, new() {
	    private class Loader : eldalio.Operations.SimpleOperation<IContentLoadOp>, IContentLoadOp {
            private T t;
            private IContentConfig config;
            private bool loaded;

            public Loader(T t, IContentConfig config) {
                this.t = t;
                this.config = config;
                this.curOp = LoadOp();
            }

            private IEnumerator LoadOp() {
                this.t.Load(this.config); //this doesn't support any async loading.
                this.loaded = true;
                yield return false;
            }

            public ContentType LoaderType {
                get { return ContentType.Unknown; }
            }

            public IContentConfig Config {
                get { return this.config; }
            }

            public ISceneContent LoadedContent {
                get { return this.loaded ? this.t : null; }
            }
        }

        private class Unloader : eldalio.Operations.SimpleOperation<IContentUnloadOp>, IContentUnloadOp {
            private T t;
            
            public Unloader(T t) {
                this.t = t;
                this.curOp = UnloadOp();
            }

            private IEnumerator UnloadOp() {
                if (this.t != null) {
                    this.t.Unload();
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
