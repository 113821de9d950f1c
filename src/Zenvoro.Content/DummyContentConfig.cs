/*
 * Configuration whose content type can be chosen at will. Set stores the given path as a full file
 * path, clearing any base directory, together with the type.
 */
using UnityEngine;
using System;
using Zenvoro.Content;


namespace Zenvoro.Content
{
	public class DummyContentConfig : ContentConfig
	{
		/// <summary>
		/// Starts as the enum's default value until Set or SetType runs.
		/// </summary>
		ContentType type;

		public DummyContentConfig () : base()
		{}
		
		public DummyContentConfig (string filepath, ContentType type) : this()
		{
			Set( filepath, type);
		}
		
		public void Set (string filepath, ContentType type)
		{
			SetFullFilePath( filepath );
			this.type = type;
		}
		
		public void SetType (ContentType toType)
		{
			type = toType;
		}
		
		public override ContentType Type
		{
			get
			{
				return type;
			}
		}
	}
}
