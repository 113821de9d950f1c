/*
 * Marks content as an asset bundle through Type and adds one flag, CanUnloadAssets, which is false
 * unless set.
 */
using UnityEngine;
using System;

namespace Zenvoro.Content
{
	public class ContentConfig_AssetBundle : ContentConfig, IContentConfig_AssetBundle
	{

		public ContentConfig_AssetBundle ()
		{}

		#region IContentConfig_AssetBundle implementation

		public bool CanUnloadAssets { get; set; }
		#endregion

		public override ContentType Type
		{
			get
			{
				return ContentType.AssetBundle;
			}
		}
	}
}
