// Part of the stand-in for the Unity engine: Object, the base of every engine object
// (live-object registry, "fake null" after destruction, Destroy and Instantiate).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        // Every object ever made, by weak reference and in creation order. Scene objects are
        // kept alive by the player loop; assets such as textures may be collected.
        private static readonly List<WeakReference<Object>> registry = new List<WeakReference<Object>>();
        private static int registryCompactAt = 1024;
        private static int nextInstanceId = 1;

        private string objectName = "";
        internal int instanceId;
        internal bool isDestroyed;

        public HideFlags hideFlags;

        public Object()
        {
            Register(this);
        }

        private static void Register(Object obj)
        {
            lock (registry)
            {
                obj.instanceId = nextInstanceId++;
                registry.Add(new WeakReference<Object>(obj));
                if (registry.Count >= registryCompactAt)
                {
                    CompactRegistry();
                    registryCompactAt = Math.Max(1024, registry.Count * 2);
                }
            }
        }

        // A shallow copy of an asset (not a scene object), registered as a new object.
        internal Object CopyAsset()
        {
            // MemberwiseClone copies every field as it stands, non-serialized ones included, and
            // nested objects are shared rather than copied; Unity's Instantiate copies the
            // serialized data instead, so nested serializable values get their own copies and
            // non-serialized fields are not carried over.
            Object copy = (Object)MemberwiseClone();
            Register(copy);
            copy.name = name + "(Clone)";
            return copy;
        }

        public string name
        {
            get { return GetObjectName(); }
            set { SetObjectName(value); }
        }

        internal virtual string GetObjectName()
        {
            return objectName;
        }

        internal virtual void SetObjectName(string value)
        {
            objectName = value ?? "";
        }

        // An object is alive until its destruction has taken effect.
        internal static bool IsAlive(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.isDestroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = IsAlive(a);
            bool bAlive = IsAlive(b);
            if (!aAlive || !bAlive)
            {
                return !aAlive && !bAlive;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        // `if (obj)`: whether the object is alive.
        public static implicit operator bool(Object exists)
        {
            return IsAlive(exists);
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return !IsAlive(this);
            }
            Object otherObject = other as Object;
            if (ReferenceEquals(otherObject, null))
            {
                return false;
            }
            return this == otherObject;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        // ---- Destruction ----

        public static void Destroy(Object obj)
        {
            if (MayDestroy(obj))
            {
                PlayerLoop.QueueDestroy(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (MayDestroy(obj))
            {
                obj.DestroyNow();
            }
        }

        private static bool MayDestroy(Object obj)
        {
            if (!IsAlive(obj))
            {
                return false;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the Transform component is not allowed; destroy the GameObject instead.");
                return false;
            }
            return true;
        }

        // Runs the destruction; scene objects override this to run OnDisable/OnDestroy and detach.
        internal virtual void DestroyNow()
        {
            isDestroyed = true;
        }

        // ---- Lookup ----

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object obj in LiveObjects())
            {
                if (type.IsInstanceOfType(obj) && IsFindable(obj))
                {
                    return obj;
                }
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object obj in LiveObjects())
            {
                T match = obj as T;
                if (!ReferenceEquals(match, null) && IsFindable(obj))
                {
                    found.Add(match);
                }
            }
            return found.ToArray();
        }

        // Scene objects are found only while their GameObject is active; assets always. Objects kept
        // out of the scene (HideFlags.DontSave, on them or their GameObject) are not found.
        private static bool IsFindable(Object obj)
        {
            if (KeptOutOfScene(obj))
            {
                return false;
            }
            Component component = obj as Component;
            if (!ReferenceEquals(component, null))
            {
                return !ReferenceEquals(component.gameObject, null) && component.gameObject.activeInHierarchy
                    && !KeptOutOfScene(component.gameObject);
            }
            GameObject gameObject = obj as GameObject;
            if (!ReferenceEquals(gameObject, null))
            {
                return gameObject.activeInHierarchy;
            }
            return true;
        }

        private static bool KeptOutOfScene(Object obj)
        {
            return (obj.hideFlags & HideFlags.DontSave) == HideFlags.DontSave;
        }

        // A snapshot of the objects that are alive, in creation order.
        internal static List<Object> LiveObjects()
        {
            List<Object> live = new List<Object>();
            lock (registry)
            {
                foreach (WeakReference<Object> reference in registry)
                {
                    Object obj;
                    if (reference.TryGetTarget(out obj) && !obj.isDestroyed)
                    {
                        live.Add(obj);
                    }
                }
            }
            return live;
        }

        // Drops the entries of collected or destroyed objects.
        internal static void CompactRegistry()
        {
            lock (registry)
            {
                registry.RemoveAll(reference =>
                {
                    Object obj;
                    return !reference.TryGetTarget(out obj) || obj.isDestroyed;
                });
            }
        }

        // ---- Instantiation ----

        public static Object Instantiate(Object original)
        {
            if (!IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject originalObject = original as GameObject;
            if (!ReferenceEquals(originalObject, null))
            {
                return Cloner.CloneGameObject(originalObject);
            }
            Component originalComponent = original as Component;
            if (!ReferenceEquals(originalComponent, null))
            {
                return Cloner.CloneComponentOwner(originalComponent);
            }
            return original.CopyAsset();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }
    }
}
