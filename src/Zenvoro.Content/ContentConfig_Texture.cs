/*
 * Describes texture content through Type, with an optional 3D flag, one transform and material,
 * and an array of plane configs that stays null until set.
 */
using UnityEngine;
using System;

namespace Zenvoro.Content
{
	public class ContentConfig_Texture : ContentConfig, IContentConfig_Texture
	{

		public ContentConfig_Texture ()
		{}

		#region IContentConfig_Texture implementation

		public bool? ThreeD { get; set; }

		public ITransformConfig TransformConfig { get; set; }

		public IMaterialConfig MaterialConfig { get; set; }

		public IPlaneMeshConfig[] PlaneConfigs { get; set; }
		#endregion

		public override ContentType Type
		{
			get
			{
				return ContentType.Texture;
			}
		}
	}
}
