/*
 * Marks content as a web page through Type; it has no settings of its own.
 */
using UnityEngine;
using System;

namespace Zenvoro.Content
{
	public class ContentConfig_WebPage : ContentConfig, IContentConfig_WebPage
	{

		public ContentConfig_WebPage ()
		{}

		public override ContentType Type
		{
			get
			{
				return ContentType.WebPage;
			}
		}
	}
}
