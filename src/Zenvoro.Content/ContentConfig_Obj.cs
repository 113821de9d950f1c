/*
 * Describes OBJ content: nullable loading settings (LinesPerFrame, MaxFrames, LHS and the two
 * illum values), left null when not given, plus an optional transform. Type reports
 * ContentType.Obj.
 */
using UnityEngine;
using System;

namespace Zenvoro.Content
{
	public class ContentConfig_Obj : ContentConfig, IContentConfig_Obj
	{

		public ContentConfig_Obj ()
		{}

		#region IContentConfig_Obj implementation

		public int? LinesPerFrame { get; set; }

		public int? MaxFrames { get; set; }

		public bool? LHS { get; set; }

		public int? FallbackIllum { get; set; }

		public int? ForceIllum { get; set; }

		public ITransformConfig TransformConfig { get; set; }
		#endregion

		public override ContentType Type
		{
			get
			{
				return ContentType.Obj;
			}
		}
	}
}
