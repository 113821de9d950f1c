/*
 * Describes video content: 3D, loop and key frame flags, a key frame texture path read back as a
 * url or a full path, and material configs gathered by AddMaterialConfig.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Zenvoro.Content
{
	public class ContentConfig_Video : ContentConfig, IContentConfig_Video
	{
		protected List<IMaterialConfig> materialConfigs;

		public ContentConfig_Video ()
		{}

		/// <summary>
		/// The key frame texture's path as the manifest gives it: relative to the base directory, or a url.
		/// </summary>
		public string KeyFrameTexPath { get; set; }

		public void AddMaterialConfig (IMaterialConfig config)
		{
			if (materialConfigs == null)
			{
				materialConfigs = new List<IMaterialConfig>();
			}

			materialConfigs.Add( config );
		}

		#region IContentConfig_Video implementation

		public bool ThreeDVideo { get; set; }

		public bool Loop { get; set; }

		public bool ApplyKeyFrameTex { get; set; }

		public string KeyFrameTexUrl
		{
			get
			{
				// Checks for null itself, so CalculateURL never sees a missing path.
				return KeyFrameTexPath == null ? null : CalculateURL( KeyFrameTexPath, baseDir );
			}
		}

		public string FullKeyFrameTexPath
		{
			get
			{
				// Unlike KeyFrameTexUrl, this passes the path on even when it is null.
				return CalculateFullPath( KeyFrameTexPath, baseDir, false );
			}
		}

		public IMaterialConfig[] MaterialConfigs
		{
			// A new array on each read, empty when nothing was added, so changing it leaves this
			// config untouched.
			get{ return materialConfigs == null ? new IMaterialConfig[0] : materialConfigs.ToArray(); }
		}

		public string[] MaterialNames
		{
			// Names come in the order the configs were added.
			get{ return Array.ConvertAll( MaterialConfigs, (IMaterialConfig m) => m.Name ); }
		}
		#endregion

		public override ContentType Type
		{
			get
			{
				return ContentType.Video;
			}
		}
	}
}
