/*
 * Builds scene viewers by view type. A static map from view type to component type is filled once
 * from the factory attribute, and the chosen component is added to a new GameObject named Viewer.
 * ViewerForMap then passes its config to the new viewer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	public class SceneViewerFactory
	{
		private static Dictionary<ViewType, Type> typeMap;
		static SceneViewerFactory()
		{
			typeMap = SceneViewerFactoryAttribute.GenerateTypeMap();
		}
		public static SceneViewer ViewerForMap(IViewConfig map)
		{
			if (map == null)
				return null;
			SceneViewer viewer = ViewerForType(map.Type);
			if (viewer != null)
				viewer.SetViewConfig(map);
			return viewer;
		}
		public static SceneViewer ViewerForType(ViewType viewType)
		{
			SceneViewer viewer = null;
			if (typeMap.ContainsKey(viewType))
			{
				GameObject go = null;
				Component component = null;
				try
				{
					go = new GameObject("Viewer");
					component = go.AddComponent(typeMap[viewType]);
				}
				catch
				{
				}
				// If AddComponent threw or the component is not a SceneViewer, the GameObject is
				// destroyed at once so no empty object is left, and null is returned.
				if (component != null)
					viewer = component as SceneViewer;
				if (viewer == null && go != null)
					UnityEngine.Object.DestroyImmediate(go);
			}
			return viewer;
		}
	}
}
