// Part of the stand-in for the Unity engine: rendering data and calls (Material, Shader, Mesh, GL,
// Graphics, GUI). Materials and meshes only hold what is set on them. GL and Graphics.DrawTexture
// draw on the CPU into the active RenderTexture (the screen keeps nothing); IMGUI draws nothing and
// its buttons take the clicks that the host feeds (EngineHost.ClickButton).

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class Material : Object
    {
        private const string MainTextureName = "_MainTex";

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

        // Like Unity, whether the material's shader declares the property.
        public bool HasProperty(string propertyName)
        {
            return shader != null && Array.IndexOf(shader.properties, propertyName) >= 0;
        }

        public void SetColor(string propertyName, Color value)
        {
            colors[propertyName] = value;
        }

        public void SetFloat(string propertyName, float value)
        {
            floats[propertyName] = value;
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
        // Unity's built-in shaders that the code names, with the properties they declare.
        private static readonly Dictionary<string, string[]> builtIn = new Dictionary<string, string[]>
        {
            { "Diffuse", new[] { "_Color", "_MainTex" } },
            { "Unlit/Texture", new[] { "_MainTex" } },
            { "Unlit/Transparent", new[] { "_MainTex" } }
        };
        private static Dictionary<string, Shader> table;

        internal readonly string[] properties;
        private readonly string file;

        private Shader(string shaderName, string[] properties, string file)
        {
            name = shaderName;
            this.properties = properties;
            this.file = file;
        }

        // The built-in shaders and the project's, in its Resources folder, by name.
        private static Dictionary<string, Shader> Table
        {
            get
            {
                lock (builtIn)
                {
                    if (table == null)
                    {
                        table = builtIn.ToDictionary(b => b.Key, b => new Shader(b.Key, b.Value, null));
                        string[] files = Directory.Exists(Resources.Folder)
                            ? Directory.GetFiles(Resources.Folder, "*.shader", SearchOption.AllDirectories) : new string[0];
                        foreach (string file in files)
                        {
                            Shader shader = Read(file);
                            table[shader.name] = shader;
                        }
                    }
                    return table;
                }
            }
        }

        // Like Unity, null for a name that is neither built in nor one of the project's shaders.
        public static Shader Find(string name)
        {
            Shader shader;
            return name != null && Table.TryGetValue(name, out shader) ? shader : null;
        }

        // The project's shader in a file of the Resources folder.
        internal static Shader InFile(string file)
        {
            return Table.Values.FirstOrDefault(shader => shader.file == file);
        }

        // A ShaderLab file: its name (Shader "name") and the properties its Properties block declares,
        // one a line (name ("Display name", Type) = default).
        private static Shader Read(string file)
        {
            string text = File.ReadAllText(file);
            int subShader = text.IndexOf("SubShader", StringComparison.Ordinal);
            MatchCollection declared = Regex.Matches(subShader < 0 ? text : text.Substring(0, subShader), "(?m)^\\s*(\\w+)\\s*\\(\\s*\"");
            return new Shader(Regex.Match(text, "Shader\\s+\"([^\"]+)\"").Groups[1].Value,
                declared.Select(m => m.Groups[1].Value).ToArray(), file);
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
            // As in SetTriangles, no index is checked against the vertex count.
            set { subMeshTriangles = new List<int[]> { value == null ? new int[0] : (int[])value.Clone() }; }
        }

        // One sub-mesh a material of the renderer.
        public int subMeshCount
        {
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
            // Indices are not checked against the vertex count, unlike Unity, which rejects
            // triangles that reference missing vertices. A bad index only fails later, in
            // RecalculateNormals.
            subMeshTriangles[submesh] = triangles == null ? new int[0] : (int[])triangles.Clone();
        }

        public Vector2[] uv
        {
            set { meshUv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])meshNormals.Clone(); }
            set { meshNormals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        // Like Unity: each vertex's normal is the sum of its triangles' normals (clockwise is the front), normalized.
        public void RecalculateNormals()
        {
            Vector3[] sums = new Vector3[meshVertices.Length];
            foreach (int[] part in subMeshTriangles)
            {
                for (int i = 0; i + 2 < part.Length; i += 3)
                {
                    Vector3 face = Vector3.Cross(meshVertices[part[i + 1]] - meshVertices[part[i]], meshVertices[part[i + 2]] - meshVertices[part[i]]);
                    for (int corner = 0; corner < 3; corner++)
                    {
                        sums[part[i + corner]] += face;
                    }
                }
            }
            for (int i = 0; i < sums.Length; i++)
            {
                sums[i] = sums[i].normalized;
            }
            meshNormals = sums;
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

    // Immediate-mode state: the pixel matrix that Graphics.DrawTexture maps its rects through, and
    // clearing the active render texture.
    public static class GL
    {
        // left, right, bottom, top of the current pixel matrix; null maps pixels of the target, origin bottom-left.
        private static float[] pixelMatrix;
        private static readonly Stack<float[]> matrixStack = new Stack<float[]>();

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            RenderTexture target = RenderTexture.active;
            // clearDepth is ignored because targets here hold only colors. Unity also clears the
            // depth buffer when it is true.
            if (clearColor && !ReferenceEquals(target, null) && target.pixels != null)
            {
                Array.Fill(target.pixels, Graphics.ToColor32(backgroundColor));
            }
        }

        /// <summary>
        /// Does nothing, where Unity drops its cached render state.
        /// </summary>
        public static void InvalidateState()
        {
        }

        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
            pixelMatrix = new[] { left, right, bottom, top };
        }

        public static void PushMatrix()
        {
            matrixStack.Push(pixelMatrix);
        }

        public static void PopMatrix()
        {
            pixelMatrix = matrixStack.Count > 0 ? matrixStack.Pop() : null;
        }

        // Where a point lands in the target, in pixels from its bottom-left corner.
        internal static Vector2 ToTarget(float x, float y, int targetWidth, int targetHeight)
        {
            if (pixelMatrix == null)
            {
                return new Vector2(x, y);
            }
            float left = pixelMatrix[0];
            float right = pixelMatrix[1];
            float bottom = pixelMatrix[2];
            float top = pixelMatrix[3];
            return new Vector2((x - left) / (right - left) * targetWidth, (y - bottom) / (top - bottom) * targetHeight);
        }
    }

    public static class Graphics
    {
        // Draws the source rect (uv, 0..1) of the texture over the screen rect, whose y grows from the
        // image's top to its bottom, into the active render texture: point sampling, the texture's wrap
        // mode, alpha blending. Borders and the material are not applied; the screen keeps nothing.
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder,
            int topBorder, int bottomBorder, Material mat)
        {
            RenderTexture target = RenderTexture.active;
            if (ReferenceEquals(target, null) || target.pixels == null || texture == null || texture.pixels == null
                || texture.width == 0 || texture.height == 0)
            {
                return;
            }
            // The image's top-left corner and its bottom-right corner, in target pixels.
            Vector2 topLeft = GL.ToTarget(screenRect.xMin, screenRect.yMin, target.width, target.height);
            Vector2 bottomRight = GL.ToTarget(screenRect.xMax, screenRect.yMax, target.width, target.height);
            int x0 = Math.Max(0, (int)Math.Ceiling(Math.Min(topLeft.x, bottomRight.x) - 0.5f));
            int x1 = Math.Min(target.width, (int)Math.Ceiling(Math.Max(topLeft.x, bottomRight.x) - 0.5f));
            int y0 = Math.Max(0, (int)Math.Ceiling(Math.Min(topLeft.y, bottomRight.y) - 0.5f));
            int y1 = Math.Min(target.height, (int)Math.Ceiling(Math.Max(topLeft.y, bottomRight.y) - 0.5f));
            for (int py = y0; py < y1; py++)
            {
                // 0 at the image's bottom edge, 1 at its top edge.
                float fromBottom = (py + 0.5f - bottomRight.y) / (topLeft.y - bottomRight.y);
                int ty = Texel(sourceRect.y + fromBottom * sourceRect.height, texture.height, texture.wrapMode);
                for (int px = x0; px < x1; px++)
                {
                    float fromLeft = (px + 0.5f - topLeft.x) / (bottomRight.x - topLeft.x);
                    int tx = Texel(sourceRect.x + fromLeft * sourceRect.width, texture.width, texture.wrapMode);
                    int d = py * target.width + px;
                    target.pixels[d] = Blend(texture.pixels[ty * texture.width + tx], target.pixels[d]);
                }
            }
        }

        private static int Texel(float coordinate, int size, TextureWrapMode wrapMode)
        {
            return Texture.Wrap((int)Math.Floor(coordinate * size), size, wrapMode);
        }

        // Source over destination, by the source's alpha.
        private static Color32 Blend(Color32 src, Color32 dst)
        {
            int a = src.a;
            int keep = 255 - a;
            return new Color32(
                (byte)((src.r * a + dst.r * keep + 127) / 255),
                (byte)((src.g * a + dst.g * keep + 127) / 255),
                (byte)((src.b * a + dst.b * keep + 127) / 255),
                (byte)((a * 255 + dst.a * keep + 127) / 255));
        }

        internal static Color32 ToColor32(Color color)
        {
            return new Color32(ToByte(color.r), ToByte(color.g), ToByte(color.b), ToByte(color.a));
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Math.Clamp(value, 0f, 1f) * 255f);
        }
    }

    // Immediate-mode GUI; nothing is drawn. A button returns true once for each click that the host
    // fed for its text (EngineHost.ClickButton).
    public static class GUI
    {
        private static readonly List<string> pendingClicks = new List<string>();

        /// <summary>
        /// Only stored: nothing is drawn, so it orders nothing and plays no part in which button
        /// takes a click.
        /// </summary>
        public static int depth { get; set; }

        public static void Box(Rect position, string text)
        {
        }

        public static bool Button(Rect position, string text)
        {
            lock (pendingClicks)
            {
                // The rect is ignored, unlike Unity, where the click must fall inside position.
                // The first button asked for with the fed text takes the click, and a click for a
                // text that no button shows stays pending.
                return pendingClicks.Remove(text);
            }
        }

        public static void Label(Rect position, string text)
        {
        }

        internal static void FeedClick(string text)
        {
            lock (pendingClicks)
            {
                pendingClicks.Add(text);
            }
        }
    }
}
