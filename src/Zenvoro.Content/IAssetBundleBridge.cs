/*
 * Wraps a Unity AssetBundle behind name listings and loaders that come in two forms. The
 * asynchronous loaders return an IEnumerator that a caller steps through or runs as a coroutine,
 * and they pass the result to an AssetBundleLoadDelegate along with an error string. The direct
 * loaders return the object itself. Unload passes on the choice of whether already loaded objects
 * are unloaded too.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Zenvoro.Content
{
	/// <summary>
	/// A generic callback restricted to UnityEngine.Object types that receives the loaded object
	/// together with an error string.
	/// </summary>
	public delegate void AssetBundleLoadDelegate<T>(T loadedObj, string error)
		where T : UnityEngine.Object;
	public interface IAssetBundleBridge
	{
		
		AssetBundle Bundle {get;}
		string BundleName {get;}
		
		
		//all object names
		string[] GetAllObjectNames<T>()
			where T : UnityEngine.Object;
		string[] GetAllObjectNames();
		string[] GetAllGameObjectNames();

		
		//Loading...
		IEnumerator LoadObjectAsyncOperation<T>(string name, AssetBundleLoadDelegate<T> loadedCB)
			where T : UnityEngine.Object;
		IEnumerator LoadObjectAsyncOperation(string name, AssetBundleLoadDelegate<UnityEngine.Object> loadedCB);
		IEnumerator LoadGameObjectAsyncOperation(string name, AssetBundleLoadDelegate<GameObject> loadedCB);
		
		

		//load an object
		T LoadObject<T>(string name)
			where T : UnityEngine.Object;
		//load an object
		UnityEngine.Object LoadObject(string name);
		//load a game object
		GameObject LoadGameObject(string name);
		
		
		//Loading the main asset
		string GetMainAssetName();
		
		UnityEngine.Object LoadMainAsset();
		IEnumerator LoadMainAssetAsyncOperation(AssetBundleLoadDelegate<UnityEngine.Object> loadedCB);
		

		//load all assets, and then all game objects
		T[] LoadAllObjects<T>() where T : UnityEngine.Object;
		UnityEngine.Object[] LoadAllObjects();
		UnityEngine.GameObject[] LoadAllGameObjects();
		
		void Unload(bool unloadAllLoadedObjects);

	}
}
