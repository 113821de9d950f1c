/*
 * Marks classes as loaders for an ARP content type and finds them by reflecting over every
 * assembly loaded in the current app domain. Several attributes are allowed per class, so one
 * class can be mapped to more than one content type. GetMappedTypes returns each marked class with
 * all its attributes, and ARPLoadOpFactory turns that into its lookup table. Every call rescans
 * the assemblies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using UnityEngine;

using belmevel;
using belmevel.Internal;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// A marker attribute for types that can load a specific ARP map type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
	public sealed class ARPLoadOpFactoryAttribute : System.Attribute
	{

		private readonly ContentType type;

		public ARPLoadOpFactoryAttribute(ContentType type)
		{
			this.type = type;
		}

		public ContentType Type
		{
			get { return type; }
		}

		public static Type[] GetAllTypesWith()
		{
			return GetAllTypesWithAttribute<ARPLoadOpFactoryAttribute>(true, AppDomain.CurrentDomain.GetAssemblies());
		}

		public static Dictionary<Type, ARPLoadOpFactoryAttribute[]> GetMappedTypes()
		{
			return GetTypeAttributeMap<ARPLoadOpFactoryAttribute>(true, AppDomain.CurrentDomain.GetAssemblies());
		}

		public static ARPLoadOpFactoryAttribute[] GetAll()
		{
			return GetMappedTypes().SelectMany(m => m.Value).ToArray();
		}

		#region Private API

		/// <summary>
		/// An assembly whose GetTypes throws is skipped whole, so its marked types are silently
		/// left out of the result; with no assemblies the result is empty.
		/// </summary>
		private static Type[] GetAllTypesWithAttribute<T>(bool inherit = true, params Assembly[] inAssemblies) where T : System.Attribute
		{
			var targetTypes = new List<Type>();
			if(inAssemblies.Length > 0)
			{
				Type aType = typeof(T);
				foreach(var assembly in inAssemblies)
				{
					try
					{ 
						targetTypes.AddRange(assembly.GetTypes().Where((t) => t.IsDefined(aType, inherit)));
					}
					catch { }
				}
			}
			return targetTypes.ToArray();
		}

		internal static Dictionary<Type, T[]> GetTypeAttributeMap<T>(bool inherit = true, params Assembly[] inAssemblies) where T : System.Attribute
		{ 
			var retMap = new Dictionary<Type, T[]>();

			var allTypes = GetAllTypesWithAttribute<T>(inherit, inAssemblies);
			if(allTypes.Length > 0)
			{
				Type aType = typeof(T);
				for(int i = 0; i < allTypes.Length; i++)
				{ 
					// Holds every attribute of type T on the class, including inherited ones when
					// inherit is true, so a class marked twice yields a two-element array.
					retMap[allTypes[i]] = allTypes[i].GetCustomAttributes(aType, inherit).Where(a => a is T).Select(a => a as T).ToArray();
				}
			}

			return retMap;
		}

		#endregion
	}
}
