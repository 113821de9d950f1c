using System;
using UnityEngine;

namespace Zenvoro.Content
{
	public interface IAssetBundleManifest 
	{
		//Version of assetbundlemanifestbridge
		int ManifestVersion {get;}
		
		//Version used in building the asset bundle
		string BuildVersion {get;}
		
		//Final build platform
		RuntimePlatform Platform {get;}
	
		//Collection lookup methods
		string[] GetAllObjectNames<T>() 
			where T : UnityEngine.Object;
		string[] GetAllObjectNames();
		string[] GetAllGameObjectNames();

		//collections of asset infos
		IAssetBundleObject[] GetAllAssetInfos<T>(string withName) 
			where T : UnityEngine.Object;
		IAssetBundleObject[] GetAllAssetInfos<T>() 
			where T : UnityEngine.Object;
		

		//find individual asset infos
		IAssetBundleObject FindAssetInfo<T>(string withName) 
			where T : UnityEngine.Object;
		/// <summary>
		/// The Type overload serves callers with no compile-time type, while the generic form needs
		/// T known at compile time.
		/// </summary>
		IAssetBundleObject FindAssetInfo(string withName, Type ofType);
		IAssetBundleObject FindAssetInfo(string withName);

		IAssetBundleObject[] AllAssetInfos {get;}
		
		/// <summary>
		/// The main asset is given whole and also in parts: name, type and path.
		/// </summary>
		IAssetBundleObject MainAssetInfo {get;}
		string MainAssetName {get;}
		Type MainAssetType {get;}
		string MainAssetPath {get;}

	}
}
