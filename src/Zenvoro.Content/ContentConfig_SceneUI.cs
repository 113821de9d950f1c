/*
 * Marks content as scene UI through Type. Its one setting is IsExclusive, which a caller can turn
 * off after construction.
 */
using UnityEngine;
using System;
using Zenvoro.Content.ARP;

namespace Zenvoro.Content
{
	public class ContentConfig_SceneUI : ContentConfig, IContentConfig_SceneUI
	{

		public ContentConfig_SceneUI ()
		{}

		#region IContentConfig_SceneUI implementation

		// Exclusive unless told otherwise, as IARPCoherentController.LoadARPUI
		public bool IsExclusive { get; set; } = true;
		#endregion

		public override ContentType Type
		{
			get
			{
				return ContentType.SceneUI;
			}
		}
	}
}
