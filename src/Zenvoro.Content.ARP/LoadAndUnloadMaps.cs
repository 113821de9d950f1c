/*
 * Two plain holders for map work. LoadMap pairs a content config with optional custom load
 * instructions and a load op, and UnloadMap pairs scene content with its unload op.
 */
using UnityEngine;

using eldalio.Operations;
using Zenvoro.Misc;

namespace Zenvoro.Content.ARP
{
	public class LoadMap
	{
		public LoadMap()
		{
		}
		
		public LoadMap(IContentConfig Config, IContentConfigLoadInstructions CustomInstructions) : this()
		{
			this.Config = Config;
			this.CustomInstructions = CustomInstructions;
		}
		
		public IContentConfig Config {get;set;}
		public IContentLoadOp LoadOp {get;set;}
		public IContentConfigLoadInstructions CustomInstructions {get;set;}
		
		/// <summary>
		/// Custom instructions win over the config's own, and the result is null when neither is
		/// set.
		/// </summary>
		public IContentConfigLoadInstructions FoundInstructions
		{
			get
			{
				if (CustomInstructions != null)
					return CustomInstructions;
					
				if (Config != null)
					return Config.Instructions;
					
				return null;
			}
		}
	}
	
	public class UnloadMap
	{
		public UnloadMap()
		{
		}
		
		public ISceneContent Content {get; set;}
		public IContentUnloadOp UnloadOp {get; set;}
	}
}
