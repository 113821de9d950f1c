/*
 * Describes an MTL material in two views. The read-only view holds texture file names, colors,
 * scalar values and an illumination model. The settable view adds the loaded textures and a method
 * that builds a Unity Material. Each optional value is paired with a Has flag, because a default
 * color or zero alone cannot tell an absent setting from one that was set.
 */
using UnityEngine;

namespace eldalio.Misc.Obj {
	/// <summary>
	/// Lets callers supply their own material construction for a given MTL entry.
	/// </summary>
	public delegate Material GenerateMaterialDelegate(IObjMtl forMtl);
	
	public interface IObjMtlData {
	  // The name of this material
	  string Name { get;}
	
	  // Texture map filenames
	  string AmbientTexName { get;}
	
	  string DiffuseTexName { get;}
	
	  string SpecTexName { get;}
	
	  string ShininessTexName { get;}
	
	  string TransparencyTexName { get;}
	
	  string DisplacementTexName { get;}
	
	  string DecalTexName { get;}
	
	  string BumpTexName { get;}
	
	  // Colors
	  Color AmbientColor { get;}
	
	  bool HasAmbientColor { get; }
	
	  Color DiffuseColor { get;}
	
	  bool HasDiffuseColor { get; }
	
	  Color SpecColor { get;}
	
	  bool HasSpecColor { get; }
	
	  Color TransmissionFilter { get;}
	
	  bool HasTransmissionFilter { get; }
	
	  // Floats values
	  float Transparency { get;}
	
	  bool HasTransparency { get; }
	
	  float Shininess { get;}
	
	  bool HasShininess { get; }
	
	  float OpticalDensity { get;}
	
	  bool HasOpticalDensity { get; }
	
	  float Dissolve { get;}
	
	  bool HasDissolve { get; }
	
	  // The illumination model
	  IlluminationModel Illum { get;}
	
	  bool HasIllum { get; }
	
	  /// <summary>
	  /// Keeps the raw illum number, which may hold values the enum does not name.
	  /// </summary>
	  int IllumRaw { get; }
	}

	/// <summary>
	/// Redeclares the color, value and illumination members with setters, so a parser can fill them
	/// through this view.
	/// </summary>
	public interface IObjMtl : IObjMtlData {

	  // Colors
	  Color AmbientColor { get; set; }
	
	  Color DiffuseColor { get; set; }
	
	  Color SpecColor { get; set; }
	
	  Color TransmissionFilter { get; set; }
	
	  // Floats values
	  float Transparency { get; set; }
	
	  float Shininess { get; set; }
	
	  float OpticalDensity { get; set; }
	
	  float Dissolve { get; set; }
	
	  // The illumination model
	  IlluminationModel Illum { get; set; }

	  int IllumRaw { get; set; }

	  // Textures
	  Texture AmbientTex { get; set; }
	
	  Texture DiffuseTex { get; set; }
	
	  Texture SpecTex { get; set; }
	
	  Texture ShininessTex { get; set; }
	
	  Texture TransparencyTex { get; set; }
	
	  Texture DisplacementTex { get; set; }
	
	  Texture DecalTex { get; set; }
	
	  Texture BumpTex { get; set; }

	  // Generate a Material using the specified parameters
	  Material GenerateMaterial();
	}
}
