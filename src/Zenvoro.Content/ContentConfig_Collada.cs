/*
 * Marks content as a Collada model through Type; it has no settings of its own.
 */
using UnityEngine;
using System;

namespace Zenvoro.Content
{
	public class ContentConfig_Collada : ContentConfig
	{

		public ContentConfig_Collada ()
		{}

		public override ContentType Type
		{
			get
			{
				return ContentType.Collada;
			}
		}
	}
}
