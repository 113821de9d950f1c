/*
 * Describes a parsed OBJ model: its mesh, object name, group and material names, and material
 * library files. It comes in a read-only and a settable view, alongside the parser callback type
 * and the MTL illumination models.
 */
using UnityEngine;

namespace eldalio.Misc.Obj {
  public delegate void ObjParserCB<T>(T obj);

  // Illumination methods as stored in Mtl files
  public enum IlluminationModel {
    ColorOn_AmbientOff = 0,
    ColorOn_AmbientOn = 1,
    HighlightOn = 2,
    ReflectionOn_RayTraceOn = 3,
    TransparencyGlassOn_ReflectionRayTraceOn = 4,
    ReflectionFresnelOn_ReflectionRayTraceOn = 5,
    TransparencyRefractionOn_ReflectionFresnelOff_ReflectionRayTraceOn = 6,
    TransparencyRefractionOn_ReflectionFresnelOn_ReflectionRayTraceOn = 7,
    ReflectionOn_RayTraceOff = 8,
    TransparencyGlassOn_ReflectionRayTraceOff = 9,
    CastsShadowsOntoInvisibleSurfaces = 10,
    
    /// <summary>
    /// Lies outside the 0 to 10 range of the MTL standard.
    /// </summary>
    Custom_DepthMask = 200
  }

  public interface IObjData {
    Mesh Mesh { get; }
    string ObjName { get; }
    string[] GroupNames { get; }
    string[] MtlNames { get; }
    string[] MtlLibFilenames { get; }
  }

  public interface IObj : IObjData {
    Mesh Mesh { get; set; }
    string ObjName { get; set; }
    string[] GroupNames { get; set; }
    string[] MtlNames { get; set; }
    string[] MtlLibFilenames { get; set; }
  }
}
