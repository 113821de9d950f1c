/*
 * Marks content as channel UI through Type; it adds no settings of its own.
 */
using UnityEngine;
using System;

namespace Zenvoro.Content
{
	public class ContentConfig_ChannelUI : ContentConfig, IContentConfig_ChannelUI
	{

		public ContentConfig_ChannelUI ()
		{}

		public override ContentType Type
		{
			get
			{
				return ContentType.ChannelUI;
			}
		}
	}
}
