/*
 * Reads an MTL material library into ObjMtl objects and turns one into a Unity Material.
 * ReadLibrary walks the file line by line. Each newmtl line starts a new material, and each later
 * keyword goes to the matching property setter. Every setter also records a Has flag, so callers
 * can tell a value that is absent from one that is zero. Texture maps are loaded from the
 * library's own folder. Numbers are parsed in the invariant culture, and a bad number throws a
 * FormatException that names the file and line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace eldalio.Misc.Obj {
  /// <summary>
  /// One material of an MTL library: its colours, values, illumination model and texture maps.
  /// Transparency is the opacity (d, or 1 - Tr), as MaterialHelper reads it.
  /// </summary>
  public class ObjMtl : IObjMtl {
    /// <summary>
    /// These fields back the properties below and are only written through their setters, so the
    /// Has flags stay in step with them.
    /// </summary>
    private Color ambientColor, diffuseColor, specColor, transmissionFilter;
    private float transparency, shininess, opticalDensity, dissolve;
    private int illumRaw;

    public ObjMtl(string name) {
      Name = name;
    }

    public string Name { get; private set; }

    public string AmbientTexName { get; private set; }
    public string DiffuseTexName { get; private set; }
    public string SpecTexName { get; private set; }
    public string ShininessTexName { get; private set; }
    public string TransparencyTexName { get; private set; }
    public string DisplacementTexName { get; private set; }
    public string DecalTexName { get; private set; }
    public string BumpTexName { get; private set; }

    public Texture AmbientTex { get; set; }
    public Texture DiffuseTex { get; set; }
    public Texture SpecTex { get; set; }
    public Texture ShininessTex { get; set; }
    public Texture TransparencyTex { get; set; }
    public Texture DisplacementTex { get; set; }
    public Texture DecalTex { get; set; }
    public Texture BumpTex { get; set; }

    /// <summary>
    /// Setting any value also sets its Has flag, and no code clears a flag, so a flag stays true
    /// once its keyword has been read.
    /// </summary>
    public Color AmbientColor { get { return ambientColor; } set { ambientColor = value; HasAmbientColor = true; } }
    public bool HasAmbientColor { get; private set; }
    public Color DiffuseColor { get { return diffuseColor; } set { diffuseColor = value; HasDiffuseColor = true; } }
    public bool HasDiffuseColor { get; private set; }
    public Color SpecColor { get { return specColor; } set { specColor = value; HasSpecColor = true; } }
    public bool HasSpecColor { get; private set; }
    public Color TransmissionFilter { get { return transmissionFilter; } set { transmissionFilter = value; HasTransmissionFilter = true; } }
    public bool HasTransmissionFilter { get; private set; }

    public float Transparency { get { return transparency; } set { transparency = value; HasTransparency = true; } }
    public bool HasTransparency { get; private set; }
    public float Shininess { get { return shininess; } set { shininess = value; HasShininess = true; } }
    public bool HasShininess { get; private set; }
    public float OpticalDensity { get { return opticalDensity; } set { opticalDensity = value; HasOpticalDensity = true; } }
    public bool HasOpticalDensity { get; private set; }
    public float Dissolve { get { return dissolve; } set { dissolve = value; HasDissolve = true; } }
    public bool HasDissolve { get; private set; }

    /// <summary>
    /// Illum goes through IllumRaw so that HasIllum is set; a number with no enum member passes
    /// through the cast unchanged.
    /// </summary>
    public IlluminationModel Illum { get { return (IlluminationModel)illumRaw; } set { IllumRaw = (int)value; } }
    public bool HasIllum { get; private set; }
    public int IllumRaw { get { return illumRaw; } set { illumRaw = value; HasIllum = true; } }

    // A plain diffuse material with the diffuse colour and map.
    public Material GenerateMaterial() {
      Material mat = new Material(Shader.Find("Diffuse"));
      mat.name = Name;
      // Only a colour read from the file is applied; otherwise the shader's default colour stays.
      if (HasDiffuseColor) {
        mat.SetColor("_Color", DiffuseColor);
      }
      if (DiffuseTex != null) {
        mat.mainTexture = DiffuseTex;
      }
      return mat;
    }

    // Reads every material of an MTL file; texture maps are loaded from beside it.
    public static List<ObjMtl> ReadLibrary(string path) {
      List<ObjMtl> result = new List<ObjMtl>();
      ObjMtl mtl = null;
      int lineNumber = 0;
      foreach (string rawLine in File.ReadAllLines(path)) {
        lineNumber++;
        // A '#' anywhere on the line cuts off the rest of it.
        int comment = rawLine.IndexOf('#');
        string line = (comment < 0 ? rawLine : rawLine.Substring(0, comment)).Trim();
        string[] tokens = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        // This skips blank lines, comment-only lines and a keyword with no value, including a bare
        // "newmtl".
        if (tokens.Length < 2) {
          continue;
        }
        if (tokens[0] == "newmtl") {
          // The name is everything after the keyword, trimmed, so "newmtl my mat" gives "my mat".
          mtl = new ObjMtl(line.Substring(tokens[0].Length).Trim());
          result.Add(mtl);
          continue;
        }
        // Keywords that come before the first newmtl have no material to go to and are dropped.
        if (mtl == null) {
          continue;
        }
        // The last token is taken as the map's file, so options before it are skipped: "map_Kd -o
        // 0 0 tex.png" gives "tex.png".
        string texFile = tokens[tokens.Length - 1];
        switch (tokens[0]) {
          case "Ka": mtl.AmbientColor = ReadColor(tokens, path, lineNumber); break;
          case "Kd": mtl.DiffuseColor = ReadColor(tokens, path, lineNumber); break;
          case "Ks": mtl.SpecColor = ReadColor(tokens, path, lineNumber); break;
          case "Tf": mtl.TransmissionFilter = ReadColor(tokens, path, lineNumber); break;
          case "Ns": mtl.Shininess = ReadFloat(tokens[1], path, lineNumber); break;
          case "Ni": mtl.OpticalDensity = ReadFloat(tokens[1], path, lineNumber); break;
          // d is the opacity and is stored as Transparency directly; Tr below is inverted, so "Tr
          // 0.25" gives 0.75. When both appear, the later line wins.
          case "d":
            mtl.Dissolve = ReadFloat(tokens[1], path, lineNumber);
            mtl.Transparency = mtl.Dissolve;
            break;
          case "Tr": mtl.Transparency = 1f - ReadFloat(tokens[1], path, lineNumber); break;
          // The value is parsed as a float and truncated, so "illum 2" and "illum 2.9" both give
          // 2.
          case "illum": mtl.IllumRaw = (int)ReadFloat(tokens[1], path, lineNumber); break;
          case "map_Ka": mtl.AmbientTexName = texFile; mtl.AmbientTex = LoadTexture(path, texFile); break;
          case "map_Kd": mtl.DiffuseTexName = texFile; mtl.DiffuseTex = LoadTexture(path, texFile); break;
          case "map_Ks": mtl.SpecTexName = texFile; mtl.SpecTex = LoadTexture(path, texFile); break;
          case "map_Ns": mtl.ShininessTexName = texFile; mtl.ShininessTex = LoadTexture(path, texFile); break;
          case "map_d": mtl.TransparencyTexName = texFile; mtl.TransparencyTex = LoadTexture(path, texFile); break;
          case "disp": mtl.DisplacementTexName = texFile; mtl.DisplacementTex = LoadTexture(path, texFile); break;
          case "decal": mtl.DecalTexName = texFile; mtl.DecalTex = LoadTexture(path, texFile); break;
          // Both keywords fill the same bump map.
          case "bump":
          case "map_bump": mtl.BumpTexName = texFile; mtl.BumpTex = LoadTexture(path, texFile); break;
        }
      }
      return result;
    }

    private static Texture LoadTexture(string libPath, string file) {
      // The file is resolved against the library's directory; Path.Combine returns an absolute
      // file name unchanged.
      string texPath = Path.Combine(Path.GetDirectoryName(libPath), file);
      if (!File.Exists(texPath)) {
        Debug.LogWarning("ObjMtl: texture map '" + texPath + "' not found.");
        return null;
      }
      // The 2x2 size is only a placeholder, because LoadImage resizes the texture to the image.
      Texture2D tex = new Texture2D(2, 2);
      // A missing or undecodable map logs a warning and leaves the texture null, so the rest of
      // the material still loads.
      if (!tex.LoadImage(File.ReadAllBytes(texPath))) {
        Debug.LogWarning("ObjMtl: texture map '" + texPath + "' could not be read.");
        return null;
      }
      tex.name = Path.GetFileNameWithoutExtension(file);
      return tex;
    }

    private static Color ReadColor(string[] tokens, string path, int lineNumber) {
      // The keyword plus three numbers are required, and any extra tokens are ignored; "Kd 1 0"
      // throws "'Kd' needs 3 numbers".
      if (tokens.Length < 4) {
        throw new FormatException(Path.GetFileName(path) + " line " + lineNumber + ": '" + tokens[0] + "' needs 3 numbers");
      }
      return new Color(ReadFloat(tokens[1], path, lineNumber), ReadFloat(tokens[2], path, lineNumber), ReadFloat(tokens[3], path, lineNumber));
    }

    internal static float ReadFloat(string text, string path, int lineNumber) {
      float value;
      // The invariant culture makes "0.5" parse the same in every locale, and NumberStyles.Float
      // also accepts exponents such as "1e-3".
      if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) {
        throw new FormatException(Path.GetFileName(path) + " line " + lineNumber + ": '" + text + "' is not a number");
      }
      return value;
    }
  }
}
