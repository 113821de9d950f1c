/*
 * Caches one IAssetBundleBridge for each AssetBundle in a shared manager, creating it on first
 * request, and wraps the bundle's name, listing and loading calls. The async loaders are
 * coroutines that yield once and then load synchronously, passing the object or an error message
 * to the callback. Unloading through a bridge also removes it from the manager, so a later request
 * for the same bundle builds a new bridge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenvoro.Content
{
    /// <summary>
    /// Hands out one bridge for each loaded asset bundle; a bundle's main asset is its first asset.
    /// </summary>
    public class AssetBundleBridgeManager
    {
        private static AssetBundleBridgeManager sharedInstance;
        /// <summary>
        /// Keyed by the bundle object; an entry stays until its bridge's Unload removes it.
        /// </summary>
        private readonly Dictionary<AssetBundle, IAssetBundleBridge> bridges = new Dictionary<AssetBundle, IAssetBundleBridge>();

        public static AssetBundleBridgeManager SharedInstance
        {
            get { return sharedInstance ?? (sharedInstance = new AssetBundleBridgeManager()); }
        }

        public IAssetBundleBridge BridgeForBundle(AssetBundle bundle)
        {
            IAssetBundleBridge bridge;
            if (!bridges.TryGetValue(bundle, out bridge))
            {
                bridge = new AssetBundleBridge(bundle, this);
                bridges[bundle] = bridge;
            }
            return bridge;
        }

        private class AssetBundleBridge : IAssetBundleBridge
        {
            private readonly AssetBundleBridgeManager manager;

            public AssetBundleBridge(AssetBundle bundle, AssetBundleBridgeManager manager)
            {
                Bundle = bundle;
                this.manager = manager;
            }

            public AssetBundle Bundle { get; private set; }

            public string BundleName
            {
                get { return Bundle.name; }
            }

            public string[] GetAllObjectNames<T>() where T : UnityEngine.Object
            {
                // Names are found by loading each asset as T and keeping those that load, so
                // listing one type loads every asset in the bundle.
                return Bundle.GetAllAssetNames().Where(n => Bundle.LoadAsset(n, typeof(T)) != null).ToArray();
            }

            public string[] GetAllObjectNames()
            {
                return Bundle.GetAllAssetNames();
            }

            public string[] GetAllGameObjectNames()
            {
                return GetAllObjectNames<GameObject>();
            }

            public IEnumerator LoadObjectAsyncOperation<T>(string name, AssetBundleLoadDelegate<T> loadedCB) where T : UnityEngine.Object
            {
                // The callback runs on the second MoveNext, not the first.
                yield return false;
                T loaded = LoadObject<T>(name);
                // The message is null on success; a missing name and an asset of another type both
                // give a null object and this message.
                loadedCB(loaded, loaded == null ? "No object '" + name + "' in bundle '" + BundleName + "'" : null);
            }

            public IEnumerator LoadObjectAsyncOperation(string name, AssetBundleLoadDelegate<UnityEngine.Object> loadedCB)
            {
                return LoadObjectAsyncOperation<UnityEngine.Object>(name, loadedCB);
            }

            public IEnumerator LoadGameObjectAsyncOperation(string name, AssetBundleLoadDelegate<GameObject> loadedCB)
            {
                return LoadObjectAsyncOperation<GameObject>(name, loadedCB);
            }

            public T LoadObject<T>(string name) where T : UnityEngine.Object
            {
                return Bundle.LoadAsset(name, typeof(T)) as T;
            }

            public UnityEngine.Object LoadObject(string name)
            {
                return LoadObject<UnityEngine.Object>(name);
            }

            public GameObject LoadGameObject(string name)
            {
                return LoadObject<GameObject>(name);
            }

            public string GetMainAssetName()
            {
                // Null for an empty bundle, so LoadMainAsset then returns null.
                return Bundle.GetAllAssetNames().FirstOrDefault();
            }

            public UnityEngine.Object LoadMainAsset()
            {
                string mainName = GetMainAssetName();
                return mainName == null ? null : LoadObject(mainName);
            }

            public IEnumerator LoadMainAssetAsyncOperation(AssetBundleLoadDelegate<UnityEngine.Object> loadedCB)
            {
                return LoadObjectAsyncOperation(GetMainAssetName(), loadedCB);
            }

            public T[] LoadAllObjects<T>() where T : UnityEngine.Object
            {
                // Each matching asset is loaded once while listing names and again here.
                return GetAllObjectNames<T>().Select(n => LoadObject<T>(n)).ToArray();
            }

            public UnityEngine.Object[] LoadAllObjects()
            {
                return LoadAllObjects<UnityEngine.Object>();
            }

            public GameObject[] LoadAllGameObjects()
            {
                return LoadAllObjects<GameObject>();
            }

            public void Unload(bool unloadAllLoadedObjects)
            {
                // Removed before unloading so BridgeForBundle will not return this bridge for the
                // unloaded bundle.
                manager.bridges.Remove(Bundle);
                Bundle.Unload(unloadAllLoadedObjects);
            }
        }
    }
}
