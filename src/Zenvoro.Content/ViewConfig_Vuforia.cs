/*
 * Gathers the datasets of a Vuforia view and an optional web page overlay. The path arrays follow
 * the add order, so XMLFilepaths[i] and DatFilepaths[i] come from the same dataset.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Zenvoro.Content
{
	public class ViewConfig_Vuforia : IViewConfig_Vuforia
	{
		protected List<IContentConfig_QCARDataset> dataSetConfigs = new List<IContentConfig_QCARDataset>();

		public ViewConfig_Vuforia ()
		{}

		public void AddConfig (IContentConfig_QCARDataset config)
		{
			dataSetConfigs.Add( config );
		}

		public void SetOverlayConfig (IContentConfig_WebPage config)
		{
			// A later call replaces the overlay, so there is at most one.
			OverlayConfig = config;
		}

		#region IViewConfig implementation

		public string Name { get; set; }

		public ViewType Type
		{
			get{ return ViewType.Vuforia; }
		}

		public bool CanReuseViewer { get; set; }

		public bool? SupportsInput { get; set; }
		#endregion

		#region IViewConfig_Vuforia implementation

		public IContentConfig_QCARDataset[] DataSetConfigs
		{
			get{ return dataSetConfigs.ToArray(); }
		}

		public IContentConfig_WebPage OverlayConfig { get; private set; }

		public string[] XMLFilepaths
		{
			// Built anew on each read from each dataset's own XMLFilepath.
			get{ return dataSetConfigs.ConvertAll( (IContentConfig_QCARDataset d) => d.XMLFilepath ).ToArray(); }
		}

		public string[] DatFilepaths
		{
			get{ return dataSetConfigs.ConvertAll( (IContentConfig_QCARDataset d) => d.DatFilepath ).ToArray(); }
		}

		public string OverlayURL
		{
			// Null when no overlay was set.
			get{ return OverlayConfig == null ? null : OverlayConfig.Url; }
		}
		#endregion
	}
}
