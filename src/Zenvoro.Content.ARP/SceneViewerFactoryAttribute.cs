using System;
using System.Collections.Generic;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// A marker attribute for scene viewer types that can show a specific view type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
	public sealed class SceneViewerFactoryAttribute : System.Attribute
	{

		/// <summary>
		/// AllowMultiple lets one viewer class cover several view types; Inherited is false, so
		/// subclasses must be marked themselves.
		/// </summary>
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
			foreach(var mapped in ARPLoadOpFactoryAttribute.GetTypeAttributeMap<SceneViewerFactoryAttribute>(false, AppDomain.CurrentDomain.GetAssemblies()))
			{
				foreach(var attribute in mapped.Value)
				{
					// When two classes claim one view type, the later in enumeration order wins.
					typeMap[attribute.Type] = mapped.Key;
				}
			}
			return typeMap;
		}
	}
}
