/*
 * Panorama hotspot configuration with optional size, UV position, depth and pivot. Each value
 * stays null until set, so an unset value can be told apart from zero.
 */
using UnityEngine;
using System;

namespace Zenvoro.Content
{
	public class ContentConfig_PanoHotspot : ContentConfig, IContentConfig_PanoHotspot
	{

		public ContentConfig_PanoHotspot ()
		{}

		#region IContentConfig_PanoHotspot implementation

		public float? Width { get; set; }

		public float? Height { get; set; }

		public Vector2? UVCoord { get; set; }

		public float? Depth { get; set; }

		public Vector2? Pivot { get; set; }
		#endregion

		public override ContentType Type
		{
			get
			{
				return ContentType.PanoramaHotspot;
			}
		}
	}
}
