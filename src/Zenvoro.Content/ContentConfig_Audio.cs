/*
 * Holds audio content settings with the defaults below, and builds them from a manifest element in
 * CreateFromXML.
 */
using UnityEngine;
using System;
using System.Xml;
using Zenvoro.Misc;

namespace Zenvoro.Content
{
	public class ContentConfig_Audio : ContentConfig, IContentConfig_Audio
	{

		public ContentConfig_Audio ()
		{}

		public ContentConfig_Audio (IContentConfig map) : base(map)
		{}

		// Defaults as those of a Unity AudioSource
		#region IContentConfig_Audio implementation

		public bool ThreeDSound { get; set; }

		public float MinDistance { get; set; } = 1f;

		public float MaxDistance { get; set; } = 500f;

		public bool AutoPlay { get; set; } = true;

		public bool Loop { get; set; }

		public float Volume { get; set; } = 1f;
		#endregion

		/// <summary>
		/// Reads the attributes that ARPManifestParser.TextFromManifest writes for audio: ThreeD, MinD, MaxD.
		/// </summary>
		public static ContentConfig_Audio CreateFromXML (XmlReader xmlReader, IContentConfig map)
		{
			ContentConfig_Audio cfg = new ContentConfig_Audio( map );

			// A missing or unreadable attribute leaves the default. ThreeD accepts true or false
			// in any case, or 1 and 0, so ThreeD="1" turns on 3D sound.
			bool threeD;
			if (StringConverter.TryImportBool( xmlReader[ "ThreeD" ], out threeD ))
				cfg.ThreeDSound = threeD;

			float distance;
			if (StringConverter.TryImportObject( xmlReader[ "MinD" ], out distance ))
				cfg.MinDistance = distance;

			// distance is reused, but it is assigned to a field only on success. So MaxD="750"
			// gives 750, while MaxD="7,5" fails the invariant float parse and keeps 500.
			if (StringConverter.TryImportObject( xmlReader[ "MaxD" ], out distance ))
				cfg.MaxDistance = distance;

			return cfg;
		}

		public override ContentType Type
		{
			get
			{
				return ContentType.Audio;
			}
		}
	}
}
