/*
 * Describes a Vuforia dataset content. Marker configs are gathered one by one, and the dataset
 * name and its .xml and .dat paths are derived from the configured path when read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

namespace Zenvoro.Content
{
	/// <summary>
	/// A Vuforia dataset: the path names its .xml file, which has its .dat file beside it.
	/// </summary>
	public class ContentConfig_QCARDataset : ContentConfig, IContentConfig_QCARDataset
	{
		/// <summary>
		/// Null until the first AddMarkerConfig, which creates it.
		/// </summary>
		protected List<IMarkerConfig> markerConfigs;

		public ContentConfig_QCARDataset ()
		{}

		public void AddMarkerConfig (IMarkerConfig config)
		{
			if (markerConfigs == null)
			{
				markerConfigs = new List<IMarkerConfig>();
			}

			markerConfigs.Add( config );
		}

		#region IContentConfig_QCARDataset implementation

		public string DataSetName
		{
			// File name without its extension, so "Targets/shop.xml" gives "shop". Null when no
			// path is set.
			get{ return rawPathStr == null ? null : Path.GetFileNameWithoutExtension( rawPathStr ); }
		}

		public IMarkerConfig[] MarkerConfigs
		{
			// A new array on each read, empty when nothing was added.
			get{ return markerConfigs == null ? new IMarkerConfig[0] : markerConfigs.ToArray(); }
		}

		public string XMLFilepath
		{
			get{ return DataSetFilepath( ".xml" ); }
		}

		public string DatFilepath
		{
			get{ return DataSetFilepath( ".dat" ); }
		}
		#endregion

		string DataSetFilepath (string extension)
		{
			string fullPath = FullFilePath;
			if (fullPath == null)
				return null;

			// Swaps only the last extension, so "/data/shop.xml" becomes "/data/shop.dat". A path
			// with no extension just gets the new one appended.
			return fullPath.Substring( 0, fullPath.Length - Path.GetExtension( fullPath ).Length ) + extension;
		}

		public override ContentType Type
		{
			get
			{
				return ContentType.QCARDataset;
			}
		}
	}
}
