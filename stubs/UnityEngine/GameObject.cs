// Part of the stand-in for the Unity engine: GameObject, the scene node that holds a Transform
// and other components, with activation, component lookup, Find and SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private readonly Transform transformComponent;
        private bool activeFlag = true;
        internal bool isBeingDestroyed;
        internal bool isAsset;

        /// <summary>
        /// A plain field in this stub that takes any int; Unity's layer is a property that accepts
        /// only 0 to 31 and logs an error for anything else.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transformComponent = (Transform)AttachComponent(typeof(Transform));
            PlayerLoop.AddGameObject(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            if (components == null)
            {
                return;
            }
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        // A prefab asset: kept out of the scene (never awoken, updated or found), a template for Instantiate.
        internal static GameObject CreateAsset(string name, Type[] components, Transform parent)
        {
            GameObject asset = new GameObject(name);
            PlayerLoop.RemoveGameObject(asset);
            asset.isAsset = true;
            asset.transform.SetParent(parent, false);
            foreach (Type type in components)
            {
                asset.AddComponent(type);
            }
            foreach (Component component in asset.components)
            {
                if (component is MonoBehaviour script)
                {
                    PlayerLoop.RemoveBehaviour(script);
                }
            }
            return asset;
        }

        public Transform transform
        {
            get { return transformComponent; }
        }

        public bool activeSelf
        {
            get { return activeFlag; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (isBeingDestroyed || isDestroyed || !activeFlag || isAsset)
                {
                    return false;
                }
                Transform parent = transformComponent.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (activeFlag == value)
            {
                return;
            }
            activeFlag = value;
            PlayerLoop.RefreshHierarchy(this);
        }

        // Sets the flag without any message; used while cloning.
        internal void SetActiveSilently(bool value)
        {
            activeFlag = value;
        }

        // ---- Components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + componentType + "' is not a component type that can be added.");
                return null;
            }
            if (componentType == typeof(Transform))
            {
                return transformComponent;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in require.RequiredTypes())
                {
                    if (GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            Component component = AttachComponent(componentType);
            Behaviour behaviour = component as Behaviour;
            if (behaviour != null)
            {
                PlayerLoop.RefreshBehaviour(behaviour);
            }
            return component;
        }

        // Creates the component and attaches it, without Awake or OnEnable.
        internal Component AttachComponent(Type componentType)
        {
            GameObject previous = Component.attachingTo;
            Component.attachingTo = this;
            Component component;
            try
            {
                component = (Component)Activator.CreateInstance(componentType, true);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            finally
            {
                Component.attachingTo = previous;
            }
            components.Add(component);
            MonoBehaviour script = component as MonoBehaviour;
            if (script != null)
            {
                PlayerLoop.AddBehaviour(script);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T match && IsAlive(component))
                {
                    return match;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component) && IsAlive(component))
                {
                    return component;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component component in components)
            {
                if (component is T match && IsAlive(component))
                {
                    found.Add(match);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(this, includeInactive, found, true);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(this, includeInactive, found, false);
            return found.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            results.Clear();
            CollectInChildren(this, false, results, false);
        }

        // Walks this object and its descendants depth first; returns true once the first match
        // is found when only one is wanted.
        private static bool CollectInChildren<T>(GameObject node, bool includeInactive, List<T> found, bool firstOnly)
        {
            if (!includeInactive && !node.activeInHierarchy)
            {
                return false;
            }
            foreach (Component component in node.components)
            {
                if (component is T match && IsAlive(component))
                {
                    found.Add(match);
                    if (firstOnly)
                    {
                        return true;
                    }
                }
            }
            Transform nodeTransform = node.transform;
            for (int i = 0; i < nodeTransform.childCount; i++)
            {
                if (CollectInChildren(nodeTransform.GetChild(i).gameObject, includeInactive, found, firstOnly))
                {
                    return true;
                }
            }
            return false;
        }

        // ---- Find ----

        // Finds an active GameObject by name, or by a "parent/child" path; a leading "/" means a root.
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            bool rootOnly = name.StartsWith("/", StringComparison.Ordinal);
            string path = rootOnly ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? null : path.Substring(slash + 1);
            foreach (GameObject candidate in PlayerLoop.GameObjectsSnapshot())
            {
                if (candidate.name != first || !candidate.activeInHierarchy)
                {
                    continue;
                }
                if (rootOnly && candidate.transform.parent != null)
                {
                    continue;
                }
                if (rest == null)
                {
                    return candidate;
                }
                Transform target = candidate.transform.Find(rest);
                if (target != null && target.gameObject.activeInHierarchy)
                {
                    return target.gameObject;
                }
            }
            return null;
        }

        // ---- Messages ----

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            int receivers = 0;
            if (activeInHierarchy)
            {
                foreach (Component component in components.ToArray())
                {
                    MonoBehaviour script = component as MonoBehaviour;
                    if (script != null && IsAlive(script) && Messages.SendWithValue(script, methodName, value))
                    {
                        receivers++;
                    }
                }
            }
            if (receivers == 0 && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // ---- Destruction ----

        // Destroys the whole hierarchy: OnDisable everywhere, then OnDestroy, then detaches it.
        internal override void DestroyNow()
        {
            if (isDestroyed)
            {
                return;
            }
            List<GameObject> hierarchy = new List<GameObject>();
            CollectHierarchy(this, hierarchy);
            foreach (GameObject node in hierarchy)
            {
                node.isBeingDestroyed = true;
            }
            PlayerLoop.RefreshHierarchy(this);
            foreach (GameObject node in hierarchy)
            {
                foreach (Component component in node.components.ToArray())
                {
                    MonoBehaviour script = component as MonoBehaviour;
                    if (script != null && IsAlive(script) && script.wasAwoken)
                    {
                        Messages.Send(script, "OnDestroy");
                    }
                }
            }
            transformComponent.DetachFromParent();
            foreach (GameObject node in hierarchy)
            {
                foreach (Component component in node.components)
                {
                    component.MarkDestroyed();
                }
                node.isDestroyed = true;
                PlayerLoop.RemoveGameObject(node);
            }
        }

        internal static void CollectHierarchy(GameObject node, List<GameObject> hierarchy)
        {
            hierarchy.Add(node);
            Transform nodeTransform = node.transform;
            for (int i = 0; i < nodeTransform.childCount; i++)
            {
                CollectHierarchy(nodeTransform.GetChild(i).gameObject, hierarchy);
            }
        }
    }
}
