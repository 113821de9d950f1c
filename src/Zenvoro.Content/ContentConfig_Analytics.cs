/*
 * Analytics configuration with a tracking ID and a URL, built from an XML element's attributes and
 * a config whose name, path and tree settings it copies. Its URL field is separate from the
 * inherited Url property. A missing attribute gives null through the XmlReader indexer.
 */
using UnityEngine;
using System;
using System.Xml;

namespace Zenvoro.Content
{
	public class ContentConfig_Analytics : ContentConfig, IContentConfig_Analytics
	{
	
		public string TrackingID;
		public string URL;

		public ContentConfig_Analytics (IContentConfig map, string TrackingID, string URL) : base(map)
		{
			this.TrackingID = TrackingID;
			this.URL = URL;
		}

		#region IContentConfig_Analytics implementation		
		/// <summary>
		/// Explicit implementations expose the public fields read-only through the interface.
		/// </summary>
		string IContentConfig_Analytics.TrackingID
		{
			get
			{
				return TrackingID;
			}
		}
		
		string IContentConfig_Analytics.URL
		{
			get
			{
				return URL;
			}
		}
		#endregion
		
		public static ContentConfig_Analytics CreateFromXML (XmlReader xmlReader, IContentConfig map)
		{
			// Attributes are read from the reader's current element; the reader is not advanced.
			string TrackingID = xmlReader[ "TrackingID" ];
			string URL = xmlReader[ "URL" ];

			return new ContentConfig_Analytics( map, TrackingID, URL );
		}

		public override ContentType Type
		{
			get
			{
				return ContentType.Analytics;
			}
		}
		
		public override string ToString ()
		{
			return string.Format ("{0}\nTrackingID={1}\nURL={2}\n"
				, base.ToString()
				, TrackingID
				, URL
			);
		}


	}
}
