// Part of the stand-in for the Unity engine: Instantiate for scene objects, which copies a
// GameObject hierarchy with its components and their serialized fields.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags DeclaredInstanceFields =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static GameObject CloneGameObject(GameObject original)
        {
            return (GameObject)CloneHierarchy(original)[original];
        }

        // Clones the component's whole GameObject and returns the matching component of the copy.
        internal static Component CloneComponentOwner(Component original)
        {
            return (Component)CloneHierarchy(original.gameObject)[original];
        }

        // Copies the hierarchy without messages, then the fields (references into the hierarchy
        // point to the copies), then wakes the copy up as AddComponent would.
        private static Dictionary<Object, Object> CloneHierarchy(GameObject original)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Component> sources = new List<Component>();
            GameObject root = CopyNode(original, null, map, sources);
            foreach (Component source in sources)
            {
                CopyFields(source, (Component)map[source], map);
            }
            root.name = original.name + "(Clone)";
            Transform from = original.transform;
            Transform to = root.transform;
            to.localPosition = from.position;
            to.localRotation = from.rotation;
            to.localScale = from.lossyScale;
            PlayerLoop.RefreshHierarchy(root);
            return map;
        }

        private static GameObject CopyNode(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> sources)
        {
            GameObject copy = new GameObject(source.name);
            copy.SetActiveSilently(source.activeSelf);
            copy.layer = source.layer;
            copy.hideFlags = source.hideFlags;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            if (parent != null)
            {
                copy.transform.SetParentRaw(parent);
            }
            foreach (Component component in source.components)
            {
                if (component is Transform || !Object.IsAlive(component))
                {
                    continue;
                }
                map[component] = copy.AttachComponent(component.GetType());
                sources.Add(component);
            }
            for (int i = 0; i < source.transform.childCount; i++)
            {
                CopyNode(source.transform.GetChild(i).gameObject, copy.transform, map, sources);
            }
            return copy;
        }

        // Engine components copy all their fields; scripts copy the fields Unity would serialize
        // (public or [SerializeField], not readonly, not [NonSerialized], not delegates).
        private static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            // Each value is copied as it stands. Lists, nested serializable classes and arrays of
            // non-Object types stay shared with the original, where Unity's serialization gives
            // the copy its own. Only Object fields and one-dimensional Object arrays are pointed
            // at the copies (see Remap). Public fields of types Unity cannot serialize, such as
            // dictionaries, are copied here too.
            for (Type type = source.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                bool engineType = type.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in type.GetFields(DeclaredInstanceFields))
                {
                    if (!engineType)
                    {
                        if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(field.FieldType))
                        {
                            continue;
                        }
                        if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true))
                        {
                            continue;
                        }
                    }
                    field.SetValue(target, Remap(field.GetValue(source), map));
                }
            }
            Behaviour behaviour = source as Behaviour;
            if (behaviour != null)
            {
                ((Behaviour)target).SetEnabledSilently(behaviour.enabled);
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            Object reference = value as Object;
            if (!ReferenceEquals(reference, null))
            {
                Object copy;
                return map.TryGetValue(reference, out copy) ? copy : value;
            }
            Array array = value as Array;
            if (array != null && array.Rank == 1 && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }
                return copy;
            }
            return value;
        }
    }
}
