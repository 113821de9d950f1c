/*
 * Picks and builds the load operation for one piece of ARP content from its content type. On first
 * use it scans for classes marked with ARPLoadOpFactoryAttribute and caches a static table from
 * content type to loader class. Each row also notes whether the class has a constructor taking the
 * config plus an ISceneContent array. Later calls look the type up in that table and create the
 * loader by reflection.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using belmevel;
using belmevel.Internal;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// A helper class for getting an IContentLoadOp for a given ARP map.
	/// </summary>
	public class ARPLoadOpFactory
	{
		/// <summary>
		/// One table row: the loader class, and whether it has an (IContentConfig, ISceneContent[])
		/// constructor, public or not.
		/// </summary>
		private class TypeConstructorMap
		{
			public Type Type;
			public bool CanHandleAssociatedContent;
		}

		/// <summary>
		/// Built once, on the first LoaderForMap call, and shared by every later call.
		/// </summary>
		private static Dictionary<ContentType, TypeConstructorMap> typeMap;

		public ARPLoadOpFactory()
		{
		}

		/// <summary>
		/// Gets a new IContentLoadOp that can load an ARP with the given map type.
		/// </summary>
		/// <returns>The content load operation.</returns>
		/// <param name="map">The ARP map to load.</param>
		/// <param name="associatedContent">The 3d representations associated with the map.</param>
		public static IContentLoadOp LoaderForMap(IContentConfig map, ISceneContent[] associatedContent = null)
		{
			if(typeMap == null)
			{
				typeMap = GenerateTypeMap();
			}

			System.Type mapLoaderType = null;
			
			// An unmapped content type gives null rather than an exception; map must not be null,
			// since its Type is read here.
			if(typeMap.ContainsKey(map.Type))
			{
				var tcMap = typeMap[map.Type];
				mapLoaderType = tcMap.Type;
				if(mapLoaderType != null)
				{
					try
					{
						object loader;
						// The two-argument constructor is used only when content was passed and
						// the class has one. Otherwise the single-config constructor is used, and
						// this CreateInstance overload looks it up among public constructors only.
						if(associatedContent != null && tcMap.CanHandleAssociatedContent)
						{
							loader = Activator.CreateInstance(mapLoaderType, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
								null, new object[]{ map, associatedContent }, null);
						}
						else
						{
							loader = Activator.CreateInstance(mapLoaderType, new object[]{ map });
						}
						
						// A created object that does not implement IContentLoadOp comes back as
						// null.
						return loader as IContentLoadOp;
					}
					catch(Exception ex) { throw new System.Exception("Failed to create instance of " + mapLoaderType.ToString(), ex); }
				}
			}

			return null;
		}

		private static Dictionary<ContentType, TypeConstructorMap> GenerateTypeMap()
		{
			var retMap = new Dictionary<ContentType, TypeConstructorMap>();
			var loaderTypes = ARPLoadOpFactoryAttribute.GetMappedTypes();
			foreach(var kvp in loaderTypes)
			{
				foreach(var attr in kvp.Value)
				{
					ContentType type = attr.Type;
					// When several classes claim the same content type, the first one met during
					// iteration keeps it and the rest are ignored.
					if(!retMap.ContainsKey(type))
					{
						TypeConstructorMap tcMap = new TypeConstructorMap();
						tcMap.Type = kvp.Key;

						var ctors = tcMap.Type.GetConstructors(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

						foreach(var ctor in ctors)
						{
							var pInfos = ctor.GetParameters();
							if(pInfos.Length == 2)
							{
								if(pInfos[0].ParameterType == typeof(IContentConfig)
								   && pInfos[1].ParameterType == typeof(ISceneContent[]))
								{
									tcMap.CanHandleAssociatedContent = true;
								}
							}
						}

						retMap[type] = tcMap;
					}
				}
			}

			return retMap;
		}
	}
}
