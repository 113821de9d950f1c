using UnityEngine;
using System;
using Zenvoro.Content.ARP;

namespace Zenvoro.Content
{
	public class ContentConfig_Pano : ContentConfig, IContentConfig_Pano
	{
		/// <summary>
		/// The raw path is kept; the url is derived on every read, so it follows later changes to
		/// baseDir.
		/// </summary>
		protected string primaryTexPath;

		public ContentConfig_Pano ()
		{}

		#region IContentConfig_Pano implementation

		/// <summary>
		/// Set to the path the manifest gives (relative to the base directory, or a url); read as a url.
		/// </summary>
		public string PrimaryTexUrl
		{
			get
			{
				// A null or empty path is returned as is; otherwise it is resolved against
				// baseDir.
				return String.IsNullOrEmpty( primaryTexPath ) ? primaryTexPath : CalculateURL( primaryTexPath, baseDir );
			}
			set
			{
				primaryTexPath = value;
			}
		}

		public PanoType PanoType { get; set; }

		public float ImageNorthBearing { get; set; }

		public float ImagePivot { get; set; }

		public bool UseCompass { get; set; }

		public bool ClampMovement { get; set; }

		public bool AutoPlay { get; set; }

		// A full circle, as PanoHelper.GeneratePanoMesh assumes
		public float HorizontalDegrees { get; set; } = 360f;

		/// <summary>
		/// Defaults to 0 when unset.
		/// </summary>
		public float VerticalRatio { get; set; }

		/// <summary>
		/// Nullable, so an unset radius is told apart from 0.
		/// </summary>
		public float? Radius { get; set; }
		#endregion

		public override ContentType Type
		{
			get
			{
				return ContentType.Panorama;
			}
		}
	}
}
