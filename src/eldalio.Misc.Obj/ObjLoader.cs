/*
 * Parses an OBJ file in batches of lines inside an iterator stored in curOp, then builds meshes,
 * materials and GameObjects once every line is read. Parsing fills file-wide vertex,
 * texture-coordinate and normal lists and a list of parts, each holding triangle corners grouped
 * by material. The build step turns each part into a mesh with one sub-mesh per material.
 * LoadedObjs stays null until the last step finishes, and parse errors surface as a
 * FormatException naming the file and line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using eldalio.Operations;

namespace eldalio.Misc.Obj {
  /// <summary>
  /// Reads a Wavefront OBJ file, LinesPerFrame lines a step (0 = all), and the MTL libraries it names:
  /// one GameObject (MeshFilter + MeshRenderer) for each object of the file, a sub-mesh and a material
  /// for each material the object uses. The file is right-handed unless LHS is set, as Unity is left-handed.
  /// </summary>
  public class ObjLoader : SimpleOperation<IObjLoader>, IObjLoader {
    /// <summary>
    /// Faces[i] holds the triangles drawn with MtlNames[i], three corners per triangle. Each corner
    /// is {position, uv, normal} as zero-based indices, with -1 where the face gave none.
    /// </summary>
    private class ObjPart {
      public string Name;
      public List<string> Groups = new List<string>();
      public List<string> MtlNames = new List<string>();
      public List<List<int[]>> Faces = new List<List<int[]>>();
    }

    private readonly string filepath;
    private ILoadedObjContainer[] loadedObjs;

    /// <summary>
    /// These lists are shared by all parts, because OBJ indices count across the whole file rather
    /// than per object.
    /// </summary>
    private readonly List<Vector3> positions = new List<Vector3>();
    private readonly List<Vector2> uvs = new List<Vector2>();
    private readonly List<Vector3> normals = new List<Vector3>();
    private readonly List<ObjPart> parts = new List<ObjPart>();
    private readonly List<string> mtlLibs = new List<string>();
    private ObjPart currentPart;
    /// <summary>
    /// Faces that come before any usemtl line go under the name "default".
    /// </summary>
    private string currentMtl = "default";
    /// <summary>
    /// Incremented before each line is parsed, so during parsing it holds that line's 1-based
    /// number, which Failure reports.
    /// </summary>
    private int lineNumber;

    public ObjLoader(string filepath) {
      this.filepath = filepath;
      ActiveGameObjects = true;
      LinesPerFrame = 1000;
      // The iterator body does not run here; the file is first read when the operation takes its
      // first step.
      curOp = LoadEnumerator();
    }

    public static ObjLoader LoaderForFilepath(string filepath) {
      return new ObjLoader(filepath);
    }

    public bool ActiveGameObjects { get; set; }

    public GenerateMaterialDelegate GenerateMtlFactoryCB { get; set; }

    public bool LHS { get; set; }

    public int LinesPerFrame { get; set; }

    public ILoadedObjContainer[] LoadedObjs {
      get { return loadedObjs; }
    }

    private IEnumerator LoadEnumerator() {
      string[] lines = File.ReadAllLines(filepath);
      // An empty file skips this loop, so there is no division by zero and no parts.
      while (lineNumber < lines.Length) {
        int end = LinesPerFrame > 0 ? Math.Min(lines.Length, lineNumber + LinesPerFrame) : lines.Length;
        while (lineNumber < end) {
          ReadObjLine(lines[lineNumber++]);
        }
        curProgress = (float)lineNumber / lines.Length;
        if (lineNumber < lines.Length) {
          yield return false;
        }
      }

      Dictionary<string, ObjMtl> mtls = new Dictionary<string, ObjMtl>();
      foreach (string lib in mtlLibs) {
        // Library names are resolved beside the OBJ file. A missing library is only logged, and a
        // material defined twice keeps its last definition.
        string libPath = Path.Combine(Path.GetDirectoryName(filepath), lib);
        if (!File.Exists(libPath)) {
          Debug.LogWarning("ObjLoader: material library '" + libPath + "' not found.");
          continue;
        }
        foreach (ObjMtl mtl in ObjMtl.ReadLibrary(libPath)) {
          mtls[mtl.Name] = mtl;
        }
      }

      Dictionary<string, Material> materials = new Dictionary<string, Material>();
      List<ILoadedObjContainer> result = new List<ILoadedObjContainer>();
      foreach (ObjPart part in parts) {
        // Parts that never got a face, such as an "o" line followed directly by another, produce
        // no GameObject.
        if (part.Faces.Count == 0) {
          continue;
        }
        IObjMtl[] partMtls = new IObjMtl[part.MtlNames.Count];
        Material[] partMaterials = new Material[part.MtlNames.Count];
        for (int i = 0; i < partMtls.Length; i++) {
          string mtlName = part.MtlNames[i];
          ObjMtl mtl;
          // A name that no library defines gets a bare ObjMtl, so every sub-mesh still has one.
          if (!mtls.TryGetValue(mtlName, out mtl)) {
            mtl = new ObjMtl(mtlName);
            mtls[mtlName] = mtl;
          }
          Material mat;
          // Each material is made once per name and shared by every part that uses it; a null from
          // the callback is stored and used as is.
          if (!materials.TryGetValue(mtlName, out mat)) {
            mat = GenerateMtlFactoryCB != null ? GenerateMtlFactoryCB(mtl) : mtl.GenerateMaterial();
            if (mat != null) {
              mat.name = mtlName;
            }
            materials[mtlName] = mat;
          }
          partMtls[i] = mtl;
          partMaterials[i] = mat;
        }

        Obj obj = new Obj();
        obj.ObjName = part.Name;
        obj.GroupNames = part.Groups.ToArray();
        obj.MtlNames = part.MtlNames.ToArray();
        obj.MtlLibFilenames = mtlLibs.ToArray();
        obj.Mesh = BuildMesh(part);

        GameObject go = new GameObject(part.Name);
        go.AddComponent<MeshFilter>().sharedMesh = obj.Mesh;
        go.AddComponent<MeshRenderer>().sharedMaterials = partMaterials;
        go.SetActive(ActiveGameObjects);
        result.Add(new LoadedObjContainer(go, obj, partMtls));
      }
      loadedObjs = result.ToArray();
      curProgress = 1f;
    }

    private void ReadObjLine(string line) {
      int comment = line.IndexOf('#');
      string[] tokens = (comment < 0 ? line : line.Substring(0, comment))
        .Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
      if (tokens.Length == 0) {
        return;
      }
      switch (tokens[0]) {
        case "v":
          Vector3 pos = ReadVector3(tokens);
          // Unless LHS is set, x is negated to mirror the right-handed file into Unity's
          // left-handed space: "v 1 2 3" becomes (-1, 2, 3).
          positions.Add(LHS ? pos : new Vector3(-pos.x, pos.y, pos.z));
          break;
        case "vt":
          // The second coordinate defaults to 0 when missing, and any third one is ignored.
          uvs.Add(new Vector2(ReadFloat(tokens, 1), tokens.Length > 2 ? ReadFloat(tokens, 2) : 0f));
          break;
        case "vn":
          Vector3 normal = ReadVector3(tokens);
          normals.Add(LHS ? normal : new Vector3(-normal.x, normal.y, normal.z));
          break;
        case "f":
          ReadFace(tokens);
          break;
        case "o":
          // Each "o" line starts a new part, even when its name repeats an earlier one.
          currentPart = NewPart(RestOf(line, tokens));
          break;
        case "g":
          // Groups only label the current part; they do not split its geometry.
          if (currentPart == null) {
            currentPart = NewPart(Path.GetFileNameWithoutExtension(filepath));
          }
          for (int i = 1; i < tokens.Length; i++) {
            if (!currentPart.Groups.Contains(tokens[i])) {
              currentPart.Groups.Add(tokens[i]);
            }
          }
          break;
        case "usemtl":
          currentMtl = RestOf(line, tokens);
          break;
        case "mtllib":
          mtlLibs.Add(RestOf(line, tokens));
          break;
      }
    }

    private void ReadFace(string[] tokens) {
      if (tokens.Length < 4) {
        throw Failure("a face needs 3 vertices");
      }
      if (currentPart == null) {
        currentPart = NewPart(Path.GetFileNameWithoutExtension(filepath));
      }
      int mtlIndex = currentPart.MtlNames.IndexOf(currentMtl);
      if (mtlIndex < 0) {
        mtlIndex = currentPart.MtlNames.Count;
        currentPart.MtlNames.Add(currentMtl);
        currentPart.Faces.Add(new List<int[]>());
      }
      // Corner indices are resolved against the counts read so far, so a face can only reference
      // data that came before it.
      int[][] corners = new int[tokens.Length - 1][];
      for (int i = 1; i < tokens.Length; i++) {
        string[] refs = tokens[i].Split('/');
        corners[i - 1] = new[] {
          ReadIndex(refs[0], positions.Count, "vertex"),
          refs.Length > 1 && refs[1].Length > 0 ? ReadIndex(refs[1], uvs.Count, "texture coordinate") : -1,
          refs.Length > 2 && refs[2].Length > 0 ? ReadIndex(refs[2], normals.Count, "normal") : -1
        };
      }
      // The face is split into a fan from the first corner. A quad a b c d gives a b c and a c d
      // with LHS, and otherwise a c b and a d c, because mirroring x reverses the winding.
      for (int i = 1; i + 1 < corners.Length; i++) {
        currentPart.Faces[mtlIndex].Add(corners[0]);
        currentPart.Faces[mtlIndex].Add(corners[LHS ? i : i + 1]);
        currentPart.Faces[mtlIndex].Add(corners[LHS ? i + 1 : i]);
      }
    }

    /// <summary>
    /// Corners with the same position, uv and normal triple become one vertex, shared across this
    /// part's sub-meshes; each sub-mesh keeps its own triangle list.
    /// </summary>
    private Mesh BuildMesh(ObjPart part) {
      Dictionary<string, int> vertexIndex = new Dictionary<string, int>();
      List<Vector3> meshVerts = new List<Vector3>();
      List<Vector2> meshUvs = new List<Vector2>();
      List<Vector3> meshNormals = new List<Vector3>();
      List<int[]> subMeshes = new List<int[]>();
      bool recalculateNormals = false;
      foreach (List<int[]> faces in part.Faces) {
        int[] tris = new int[faces.Count];
        for (int i = 0; i < faces.Count; i++) {
          int[] corner = faces[i];
          string key = corner[0] + "/" + corner[1] + "/" + corner[2];
          int index;
          if (!vertexIndex.TryGetValue(key, out index)) {
            index = meshVerts.Count;
            vertexIndex[key] = index;
            meshVerts.Add(positions[corner[0]]);
            meshUvs.Add(corner[1] < 0 ? Vector2.zero : uvs[corner[1]]);
            meshNormals.Add(corner[2] < 0 ? Vector3.zero : normals[corner[2]]);
            // A single corner without a normal is enough to have every normal of the mesh
            // recomputed below.
            recalculateNormals |= corner[2] < 0;
          }
          tris[i] = index;
        }
        subMeshes.Add(tris);
      }
      Mesh mesh = new Mesh();
      mesh.name = part.Name;
      mesh.vertices = meshVerts.ToArray();
      mesh.uv = meshUvs.ToArray();
      mesh.normals = meshNormals.ToArray();
      mesh.subMeshCount = subMeshes.Count;
      for (int i = 0; i < subMeshes.Count; i++) {
        mesh.SetTriangles(subMeshes[i], i);
      }
      // faces without normals get them from their triangles
      if (recalculateNormals) {
        mesh.RecalculateNormals();
      }
      return mesh;
    }

    private ObjPart NewPart(string name) {
      ObjPart part = new ObjPart();
      part.Name = name;
      parts.Add(part);
      return part;
    }

    private int ReadIndex(string text, int count, string what) {
      int index;
      if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out index)) {
        throw Failure("'" + text + "' is not a " + what + " index");
      }
      // Positive indices are 1-based and negative ones count back from the end. With 8 read, 3
      // gives 2 and -1 gives 7, while 0 or 9 throw.
      int resolved = index > 0 ? index - 1 : count + index;
      if (index == 0 || resolved < 0 || resolved >= count) {
        throw Failure(what + " " + index + " does not exist (" + count + " read so far)");
      }
      return resolved;
    }

    private Vector3 ReadVector3(string[] tokens) {
      return new Vector3(ReadFloat(tokens, 1), ReadFloat(tokens, 2), ReadFloat(tokens, 3));
    }

    private float ReadFloat(string[] tokens, int index) {
      if (index >= tokens.Length) {
        throw Failure("'" + tokens[0] + "' needs " + index + " numbers");
      }
      return ObjMtl.ReadFloat(tokens[index], filepath, lineNumber);
    }

    private static string RestOf(string line, string[] tokens) {
      // Returns the text after the keyword, trimmed, so names may contain spaces: "usemtl  red
      // metal" gives "red metal". It is empty when no argument follows.
      return tokens.Length < 2 ? string.Empty : line.Substring(line.IndexOf(tokens[0], StringComparison.Ordinal) + tokens[0].Length).Trim();
    }

    private Exception Failure(string message) {
      return new FormatException(Path.GetFileName(filepath) + " line " + lineNumber + ": " + message);
    }
  }

  /// <summary>
  /// Plain data about one loaded part; the loader sets every property.
  /// </summary>
  public class Obj : IObj {
    public Mesh Mesh { get; set; }

    public string ObjName { get; set; }

    public string[] GroupNames { get; set; }

    public string[] MtlNames { get; set; }

    public string[] MtlLibFilenames { get; set; }
  }

  public class LoadedObjContainer : ILoadedObjContainer {
    public LoadedObjContainer(GameObject gameObject, IObj objInfo, IObjMtl[] mtlInfos) {
      GameObject = gameObject;
      ObjInfo = objInfo;
      MtlInfos = mtlInfos;
    }

    public GameObject GameObject { get; private set; }

    public IObj ObjInfo { get; private set; }

    public IObjMtl[] MtlInfos { get; private set; }
  }
}
