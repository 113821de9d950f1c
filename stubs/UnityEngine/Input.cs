// Part of the stand-in for the Unity engine: Input and Gyroscope (quiet devices: nothing pressed,
// no motion) and LayerMask's layer names.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly Gyroscope gyroscope = new Gyroscope();

        public static bool GetKey(KeyCode key)
        {
            return false;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }

        public static bool GetMouseButton(int button)
        {
            return false;
        }

        public static Vector3 mousePosition
        {
            get { return new Vector3(0f, 0f, 0f); }
        }

        public static Gyroscope gyro
        {
            get { return gyroscope; }
        }
    }

    public class Gyroscope
    {
        internal Gyroscope()
        {
        }

        public bool enabled { get; set; }

        public Quaternion attitude
        {
            get { return Quaternion.identity; }
        }

        public Vector3 gravity
        {
            get { return new Vector3(0f, 0f, 0f); }
        }
    }

    public struct LayerMask
    {
        // The built-in layers; names not in the table get the next free index from 8 on.
        private static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 }
        };
        private static int nextLayer = 8;

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (layers)
            {
                int layer;
                if (!layers.TryGetValue(layerName, out layer))
                {
                    if (nextLayer > 31)
                    {
                        return -1;
                    }
                    layer = nextLayer++;
                    layers[layerName] = layer;
                }
                return layer;
            }
        }
    }
}
