/*
 * Declares content configuration. IContentConfig describes one item by its name, content level,
 * file path or URL, type and platform, and it links into a tree through Parent and ChildConfigs.
 * IContentConfigModifier holds the matching setters, kept apart from the read-only contract. The
 * typed sub-interfaces add fields for each kind of content, such as data set files, video and
 * audio playback, OBJ import, textures, analytics and panorama hotspots.
 */
using System;
using UnityEngine;

namespace Zenvoro.Content
{
	
	public interface IContentConfigModifier
	{
		void SetName(string name);
		void SetUrl(string url);
		void SetContentLevel(int contentLevel);
		void SetPlatform(ContentPlatform platform);
		void SetBaseDirectory(string dir);
		void SetRelativeFilePath(string path);
		void SetInstructions(IContentConfigLoadInstructions toVal);
		void SetChildConfigs(params IContentConfig[] childConfigs);
	}

	public interface IContentConfig
	{
		string Name {get;}
		int ContentLevel {get;}
		
		string RelativeFilePath {get;}
		string FullFilePath {get;}
		string Url {get;}
		bool IsExplicitlyUrl {get;}
		
		ContentType Type {get;}
		ContentPlatform Platform {get;}
		
		IContentConfigLoadInstructions Instructions {get;}
		
		
		/// <summary>
		/// Parent is the only settable link in the tree, and child membership changes only through
		/// AddChild and RemoveChild.
		/// </summary>
		IContentConfig Parent {get;set;}
		IContentConfig[] ChildConfigs {get;}
		bool AddChild(IContentConfig config);
		bool RemoveChild(IContentConfig config);
	}
	
	
	//instructions for if we should load/activate content automatically or not
	public interface IContentConfigLoadInstructions
	{
		/// <summary>
		/// Each instruction is nullable, so a null AutoLoad, ActivateAfterLoad or MaxNum stays
		/// distinct from false or zero.
		/// </summary>
		bool? AutoLoad { get; }
		bool? ActivateAfterLoad { get; }
		int? MaxNum {get;}
	}
	
	public interface IContentConfig_AssetBundle : IContentConfig
	{
		bool CanUnloadAssets { get; }
	}
	public interface IContentConfig_QCARDataset : IContentConfig
	{
		string DataSetName {get;}
		IMarkerConfig[] MarkerConfigs {get;}
		
		string XMLFilepath {get;}
		string DatFilepath {get;}
	}
	
	public interface IContentConfig_Video : IContentConfig
	{
		
		bool ThreeDVideo { get; }
		bool Loop { get; }
		bool ApplyKeyFrameTex { get; }
		
		string KeyFrameTexUrl { get; }
		string FullKeyFrameTexPath { get; }
			
		IMaterialConfig[] MaterialConfigs { get; }
		string[] MaterialNames { get; }
	}
	
	public interface IContentConfig_Audio : IContentConfig
	{
		bool ThreeDSound { get; }
		float MinDistance { get; }
		float MaxDistance { get; }
		bool AutoPlay { get; }
		bool Loop { get; }
		float Volume { get; }
	}

	public interface IContentConfig_Obj : IContentConfig
	{
		int? LinesPerFrame { get; }
		int? MaxFrames { get; }
		bool? LHS { get; }
		int? FallbackIllum { get; }
		int? ForceIllum { get; }
		
		ITransformConfig TransformConfig {get;}
	}
	
	public interface IContentConfig_Texture : IContentConfig
	{
		bool? ThreeD { get; }
		
		ITransformConfig TransformConfig { get; }
		IMaterialConfig MaterialConfig { get; }
		
		IPlaneMeshConfig[] PlaneConfigs { get; }
	}
	
	public interface IContentConfig_ChannelUI : IContentConfig
	{
	}
	
	public interface IContentConfig_Analytics : IContentConfig
	{	
		string TrackingID { get; }
		string URL { get; }
	}
	
	public interface IContentConfig_PanoHotspot : IContentConfig
	{
		
		float? Width { get; }
		
		float? Height { get; }
		
		/// <summary>
		/// UVCoord and Pivot are nullable Vector2 values, so a hotspot can leave its placement
		/// unset.
		/// </summary>
		Vector2? UVCoord { get; }
		
		float? Depth { get; }
		
		Vector2? Pivot { get; }
	}
}
