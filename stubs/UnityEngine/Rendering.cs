// Part of the stand-in for the Unity engine: rendering data and calls (Material, Shader, Mesh, GL,
// Graphics, GUI). Materials and meshes only hold what is set on them; the drawing calls do nothing.

using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private const string MainTextureName = "_MainTex";

        // Properties that shaders commonly declare; others count once they have been set.
        private static readonly string[] commonProperties = { MainTextureName, "_Color" };

        private readonly Dictionary<string, Color> colors;
        private readonly Dictionary<string, float> floats;
        private readonly Dictionary<string, Texture> textures;
        private readonly Dictionary<string, Vector4> vectors;

        public Material(Shader shader)
        {
            this.shader = shader;
            colors = new Dictionary<string, Color>();
            floats = new Dictionary<string, float>();
            textures = new Dictionary<string, Texture>();
            vectors = new Dictionary<string, Vector4>();
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
            vectors = new Dictionary<string, Vector4>(source.vectors);
        }

        public Shader shader { get; set; }

        public Texture mainTexture
        {
            get { return GetTexture(MainTextureName); }
            set { SetTexture(MainTextureName, value); }
        }

        public bool HasProperty(string propertyName)
        {
            if (propertyName == null)
            {
                return false;
            }
            return Array.IndexOf(commonProperties, propertyName) >= 0
                || colors.ContainsKey(propertyName)
                || floats.ContainsKey(propertyName)
                || textures.ContainsKey(propertyName)
                || vectors.ContainsKey(propertyName);
        }

        public void SetColor(string propertyName, Color value)
        {
            colors[propertyName] = value;
        }

        public Color GetColor(string propertyName)
        {
            Color value;
            return colors.TryGetValue(propertyName, out value) ? value : default(Color);
        }

        public void SetFloat(string propertyName, float value)
        {
            floats[propertyName] = value;
        }

        public float GetFloat(string propertyName)
        {
            float value;
            return floats.TryGetValue(propertyName, out value) ? value : 0f;
        }

        public void SetTexture(string propertyName, Texture value)
        {
            textures[propertyName] = value;
        }

        public Texture GetTexture(string propertyName)
        {
            Texture value;
            return textures.TryGetValue(propertyName, out value) ? value : null;
        }

        public void SetVector(string propertyName, Vector4 value)
        {
            vectors[propertyName] = value;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> placeholders = new Dictionary<string, Shader>();

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        // The stand-in has no shaders: every name gives a placeholder of that name (the same one each time).
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (placeholders)
            {
                Shader shader;
                if (!placeholders.TryGetValue(name, out shader))
                {
                    shader = new Shader(name);
                    placeholders[name] = shader;
                }
                return shader;
            }
        }
    }

    public class Mesh : Object
    {
        private Vector3[] meshVertices = new Vector3[0];
        private List<int[]> subMeshTriangles = new List<int[]> { new int[0] };
        private Vector2[] meshUv = new Vector2[0];
        private Vector3[] meshNormals = new Vector3[0];
        private Bounds meshBounds;

        // Like Unity, the array properties hand out and take copies.
        public Vector3[] vertices
        {
            get { return (Vector3[])meshVertices.Clone(); }
            set
            {
                meshVertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        // All the triangles; setting them makes a single sub-mesh.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] part in subMeshTriangles)
                {
                    all.AddRange(part);
                }
                return all.ToArray();
            }
            set { subMeshTriangles = new List<int[]> { value == null ? new int[0] : (int[])value.Clone() }; }
        }

        // One sub-mesh a material of the renderer.
        public int subMeshCount
        {
            get { return subMeshTriangles.Count; }
            set
            {
                while (subMeshTriangles.Count < value)
                {
                    subMeshTriangles.Add(new int[0]);
                }
                subMeshTriangles.RemoveRange(value, subMeshTriangles.Count - value);
            }
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            subMeshTriangles[submesh] = triangles == null ? new int[0] : (int[])triangles.Clone();
        }

        public int[] GetTriangles(int submesh)
        {
            return (int[])subMeshTriangles[submesh].Clone();
        }

        public Vector2[] uv
        {
            get { return (Vector2[])meshUv.Clone(); }
            set { meshUv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])meshNormals.Clone(); }
            set { meshNormals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        // The box around the vertices, in the mesh's own space.
        public Bounds bounds
        {
            get { return meshBounds; }
        }

        public void RecalculateBounds()
        {
            if (meshVertices.Length == 0)
            {
                meshBounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Bounds box = new Bounds(meshVertices[0], Vector3.zero);
            for (int i = 1; i < meshVertices.Length; i++)
            {
                box.Encapsulate(meshVertices[i]);
            }
            meshBounds = box;
        }
    }

    // Immediate-mode state calls; with nothing rendered they have no effect.
    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }

        public static void InvalidateState()
        {
        }

        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
        }

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }
    }

    public static class Graphics
    {
        // Nothing is drawn yet.
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder,
            int topBorder, int bottomBorder, Material mat)
        {
        }
    }

    // Immediate-mode GUI; nothing is drawn and no button is ever pressed.
    public static class GUI
    {
        public static int depth { get; set; }

        public static void Box(Rect position, string text)
        {
        }

        public static bool Button(Rect position, string text)
        {
            return false;
        }

        public static void Label(Rect position, string text)
        {
        }
    }
}
