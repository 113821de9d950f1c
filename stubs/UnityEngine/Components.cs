// Part of the stand-in for the Unity engine: the built-in components that only hold data here
// (Camera, renderers, mesh filter, colliders, audio, GUI texture/layer, animation); an audio source
// plays its clip by the clock.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public float farClipPlane { get; set; } = 1000f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;

        // The first enabled camera on an active GameObject.
        public static Camera main
        {
            // No tag is checked here, unlike Unity, which returns only an enabled camera tagged
            // MainCamera.
            get
            {
                List<Camera> cameras = EnabledCameras();
                return cameras.Count > 0 ? cameras[0] : null;
            }
        }

        internal static List<Camera> EnabledCameras()
        {
            List<Camera> cameras = new List<Camera>();
            foreach (GameObject gameObject in PlayerLoop.GameObjectsSnapshot())
            {
                foreach (Camera camera in gameObject.GetComponents<Camera>())
                {
                    if (camera.isActiveAndEnabled)
                    {
                        cameras.Add(camera);
                    }
                }
            }
            return cameras;
        }

        // Screen pixels (origin bottom left) plus a distance in front of the camera, to world space.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float aspect = (float)Screen.width / Screen.height;
            float viewX = 2f * position.x / Screen.width - 1f;
            float viewY = 2f * position.y / Screen.height - 1f;
            float halfHeight = orthographic
                ? orthographicSize
                : (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0) * position.z;
            Vector3 local = new Vector3(viewX * halfHeight * aspect, viewY * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public class Renderer : Component
    {
        private Material[] materials = new Material[0];
        private bool ownsFirstMaterial;

        public Material sharedMaterial
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set
            {
                materials = new Material[] { value };
                ownsFirstMaterial = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])materials.Clone(); }
            set
            {
                materials = value == null ? new Material[0] : (Material[])value.Clone();
                ownsFirstMaterial = false;
            }
        }

        // The renderer's own copy of its first material, made on first use.
        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (!ownsFirstMaterial && shared != null)
                {
                    Material copy = new Material(shared);
                    copy.name = shared.name + " (Instance)";
                    materials[0] = copy;
                    ownsFirstMaterial = true;
                }
                return sharedMaterial;
            }
            set
            {
                materials = new Material[] { value };
                ownsFirstMaterial = true;
            }
        }

        // The world-space box around the mesh of the MeshFilter next to this renderer.
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter == null ? null : filter.sharedMesh;
                if (mesh == null)
                {
                    return new Bounds(transform.position, new Vector3(0f, 0f, 0f));
                }
                Bounds local = mesh.bounds;
                Vector3 min = local.min;
                Vector3 max = local.max;
                Bounds world = new Bounds(transform.TransformPoint(min), new Vector3(0f, 0f, 0f));
                for (int corner = 1; corner < 8; corner++)
                {
                    Vector3 point = new Vector3(
                        (corner & 1) == 0 ? min.x : max.x,
                        (corner & 2) == 0 ? min.y : max.y,
                        (corner & 4) == 0 ? min.z : max.z);
                    world.Encapsulate(transform.TransformPoint(point));
                }
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>
        /// Write-only here, the same as setting sharedMesh; in Unity, reading mesh gives the filter
        /// its own copy of the shared mesh.
        /// </summary>
        public Mesh mesh
        {
            set { sharedMesh = value; }
        }
    }

    public class Collider : Component
    {
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = new Vector3(0f, 0f, 0f);
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);
    }

    public sealed class AudioListener : Behaviour
    {
    }

    // There is no audio device: a clip plays by the game clock, for its length unless it loops.
    public sealed class AudioSource : Behaviour
    {
        private float playedBefore;
        private float startedAt = -1f;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        /// <summary>
        /// Volume and the two distances start at 0 here, where Unity's defaults are 1, 1 and 500.
        /// </summary>
        public float volume { get; set; }
        public float minDistance { get; set; }
        public float maxDistance { get; set; }
        public float spatialBlend { get; set; }

        public bool isPlaying
        {
            get { return startedAt >= 0f && clip != null && (loop || playedBefore + Time.time - startedAt < clip.Length); }
        }

        // Resumes a paused clip, else plays it from the start.
        public void Play()
        {
            if (startedAt >= 0f)
            {
                playedBefore = 0f;
            }
            startedAt = Time.time;
        }

        public void Pause()
        {
            if (isPlaying)
            {
                playedBefore += Time.time - startedAt;
                startedAt = -1f;
            }
        }

        public void Stop()
        {
            playedBefore = 0f;
            startedAt = -1f;
        }

        /// <summary>
        /// The body is empty here; Unity plays the clip at that point on a temporary object that it
        /// destroys afterwards.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
        }
    }

    // A sound; the stand-in reads WAV files only, for their length.
    public sealed class AudioClip : Object
    {
        internal float Length { get; private set; }

        // The clip of a WAV file (its data's size over the byte rate of its format), null for anything else.
        internal static AudioClip FromWav(byte[] data)
        {
            if (data.Length < 12 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || Encoding.ASCII.GetString(data, 8, 4) != "WAVE")
            {
                return null;
            }
            uint byteRate = 0;
            for (long at = 12; at + 8 <= data.Length;)
            {
                string chunk = Encoding.ASCII.GetString(data, (int)at, 4);
                uint size = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan((int)at + 4));
                if (chunk == "fmt " && at + 20 <= data.Length)
                {
                    byteRate = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan((int)at + 16));
                }
                else if (chunk == "data" && byteRate > 0)
                {
                    return new AudioClip { Length = (float)size / byteRate };
                }
                at += 8 + size + (size & 1);
            }
            return null;
        }
    }

    public sealed class GUITexture : Behaviour
    {
        public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Texture texture { get; set; }
    }

    public sealed class GUILayer : Behaviour
    {
    }

    public sealed class Animation : Behaviour
    {
    }

    // An event at a time of an animation: the function it calls and its parameter.
    public sealed class AnimationEvent
    {
        public string functionName;
        public float floatParameter;
        public int intParameter;
        public string stringParameter;
        public Object objectReferenceParameter;
        public float time;
    }
}
