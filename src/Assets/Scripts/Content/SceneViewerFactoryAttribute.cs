using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// A marker attribute for scene viewer types that can show a specific view type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
	public sealed class SceneViewerFactoryAttribute : System.Attribute
	{

		private readonly ViewType type;

		public SceneViewerFactoryAttribute(ViewType type)
		{
			this.type = type;
		}

		public ViewType Type
		{
			get { return type; }
		}

		/// <summary>
		/// The viewer type for each view type, from the marked types of the loaded assemblies.
		/// </summary>
		public static Dictionary<ViewType, Type> GenerateTypeMap()
		{
			var typeMap = new Dictionary<ViewType, Type>();
			foreach(var mapped in GetTypeAttributeMap<SceneViewerFactoryAttribute>(false, AppDomain.CurrentDomain.GetAssemblies()))
			{
				foreach(var attribute in mapped.Value)
				{
					typeMap[attribute.Type] = mapped.Key;
				}
			}
			return typeMap;
		}

		#region Private API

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

		private static Dictionary<Type, T[]> GetTypeAttributeMap<T>(bool inherit = true, params Assembly[] inAssemblies) where T : System.Attribute
		{ 
			var retMap = new Dictionary<Type, T[]>();

			var allTypes = GetAllTypesWithAttribute<T>(inherit, inAssemblies);
			if(allTypes.Length > 0)
			{
				Type aType = typeof(T);
				for(int i = 0; i < allTypes.Length; i++)
				{ 
					retMap[allTypes[i]] = allTypes[i].GetCustomAttributes(aType, inherit).Where(a => a is T).Select(a => a as T).ToArray();
				}
			}

			return retMap;
		}

		#endregion
	}
}
