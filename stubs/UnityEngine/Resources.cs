// Part of the stand-in for the Unity engine: Resources, which loads the project's own assets from the
// Resources folder shipped beside the program. A prefab (<name>.prefab) is a short text naming its
// objects and their components, built here outside the scene as the template Instantiate copies:
//     # comment
//     Name: Namespace.Component, Namespace.OtherComponent
//       Child: Namespace.Component        (two more spaces for each level down)
// A shader (<name>.shader) is the one its ShaderLab text declares (Shader.Find finds it by that name).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        internal static string Folder
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string file = FindFile(path);
            if (file == null)
            {
                return null;
            }
            Object asset;
            if (!loaded.TryGetValue(file, out asset) || !Object.IsAlive(asset))
            {
                asset = LoadFile(file);
                loaded[file] = asset;
            }
            return systemTypeInstance == null || systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        /// <summary>
        /// Unloading finishes at once in this stub, so the returned operation is already complete,
        /// whereas Unity's UnloadUnusedAssets unloads over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            Object.CompactRegistry();
            AsyncOperation operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }

        // The file at the path, whatever its extension, as Unity leaves the extension out.
        private static string FindFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string full = Path.Combine(Folder, path.Replace('/', Path.DirectorySeparatorChar));
            string directory = Path.GetDirectoryName(full);
            if (!Directory.Exists(directory))
            {
                return null;
            }
            // Only the first match in ordinal order is ever loaded, so when two assets share a
            // name, such as a prefab and a shader, Load with a type can give null even though
            // Unity would return the asset of that type.
            string[] matches = Directory.GetFiles(directory, Path.GetFileName(full) + ".*");
            Array.Sort(matches, StringComparer.Ordinal);
            return matches.Length > 0 ? matches[0] : null;
        }

        /// <summary>
        /// Only prefab and shader files load in this stub; any other extension logs an error and
        /// gives null, where Unity also loads textures, audio, text and other asset types.
        /// </summary>
        private static Object LoadFile(string file)
        {
            switch (Path.GetExtension(file))
            {
                case ".prefab":
                    return BuildPrefab(file);
                case ".shader":
                    return Shader.InFile(file);
                default:
                    Debug.LogError("Resources: no asset type for '" + file + "'.");
                    return null;
            }
        }

        private static GameObject BuildPrefab(string file)
        {
            List<Transform> levels = new List<Transform>();
            GameObject root = null;
            int lineNumber = 0;
            foreach (string rawLine in File.ReadAllLines(file))
            {
                lineNumber++;
                string line = rawLine.TrimEnd();
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                int depth = (line.Length - line.TrimStart().Length) / 2;
                int colon = line.IndexOf(':');
                string name = (colon < 0 ? line : line.Substring(0, colon)).Trim();
                if (depth > levels.Count || (depth == 0 && root != null))
                {
                    Debug.LogError(file + "(" + lineNumber + "): '" + name + "' has no parent object.");
                    return null;
                }
                List<Type> components = new List<Type>();
                foreach (string typeName in colon < 0 ? new string[0] : line.Substring(colon + 1).Split(','))
                {
                    if (typeName.Trim().Length == 0)
                    {
                        continue;
                    }
                    Type type = FindType(typeName.Trim());
                    if (type == null)
                    {
                        Debug.LogError(file + "(" + lineNumber + "): no component type '" + typeName.Trim() + "'.");
                        return null;
                    }
                    components.Add(type);
                }
                GameObject node = GameObject.CreateAsset(name, components.ToArray(), depth == 0 ? null : levels[depth - 1]);
                levels.RemoveRange(depth, levels.Count - depth);
                levels.Add(node.transform);
                if (root == null)
                {
                    root = node;
                }
            }
            return root;
        }

        private static Type FindType(string fullName)
        {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }
    }
}
