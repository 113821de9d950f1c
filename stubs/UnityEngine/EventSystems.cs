// Part of the stand-in for the Unity engine: the part of UnityEngine.EventSystems that the app
// names (the event system with its input modules, pointer data, the physics raycaster, raycast results
// and handler lookup). The physics raycaster hits the BoxColliders of the scene.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Imitates the UI event loop. Each frame an EventSystem updates the input modules on its own
    /// GameObject and lets the first enabled, supported module that asks to activate process.
    /// Modules keep pointer data by pointer id and call RaycastAll, which gathers hits from every
    /// active raycaster. The selection is one stored GameObject.
    /// </summary>
    public interface IEventSystemHandler
    {
    }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }
    }

    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        private BaseInputModule currentInputModule;

        public EventSystem()
        {
            systems.Add(this);
        }

        // The first event system that is enabled on an active GameObject.
        public static EventSystem current
        {
            get
            {
                systems.RemoveAll(system => !IsAlive(system));
                foreach (EventSystem system in systems)
                {
                    if (system.isActiveAndEnabled)
                    {
                        return system;
                    }
                }
                return null;
            }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Only stores the object; Unity also sends deselect and select events to the old and new
        /// ones.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            currentSelectedGameObject = selected;
        }

        // Everything the enabled raycasters hit under the pointer, nearest first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster raycaster in FindObjectsOfType<BaseRaycaster>())
            {
                if (raycaster.isActiveAndEnabled)
                {
                    raycaster.Raycast(eventData, raycastResults);
                }
            }
            // Sorted by distance alone; Unity's comparer weighs camera depth, sorting layers and
            // orders before distance.
            raycastResults.Sort((a, b) => a.distance.CompareTo(b.distance));
        }

        // Updates the input modules beside it, picks the first that should run and lets it process.
        void Update()
        {
            // Runs for every enabled EventSystem, while Unity returns at once unless this is
            // EventSystem.current.
            BaseInputModule[] modules = gameObject.GetComponents<BaseInputModule>();
            foreach (BaseInputModule module in modules)
            {
                if (module.isActiveAndEnabled)
                {
                    module.UpdateModule();
                }
            }
            BaseInputModule chosen = null;
            foreach (BaseInputModule module in modules)
            {
                if (module.isActiveAndEnabled && module.IsModuleSupported() && module.ShouldActivateModule())
                {
                    chosen = module;
                    break;
                }
            }
            // With no module asking to activate, the current one is dropped here; Unity keeps the
            // current one, or if there is none picks the first supported module.
            if (chosen != currentInputModule)
            {
                if (currentInputModule != null)
                {
                    currentInputModule.DeactivateModule();
                }
                currentInputModule = chosen;
                if (chosen != null)
                {
                    chosen.ActivateModule();
                }
            }
            // Runs even on the frame the module changes; Unity skips Process on that frame.
            if (currentInputModule != null)
            {
                currentInputModule.Process();
            }
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// Ignores the event system, which Unity's event data keeps.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public GameObject pointerPress { get; set; }
    }

    public struct RaycastResult
    {
        private GameObject hitObject;

        public float distance;
        public Vector3 worldPosition;
        public Vector3 worldNormal;

        public GameObject gameObject
        {
            get { return hitObject; }
            set { hitObject = value; }
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();

        protected EventSystem eventSystem
        {
            get { return GetComponent<EventSystem>(); }
        }

        public abstract void Process();

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (RaycastResult candidate in candidates)
            {
                if (candidate.gameObject != null)
                {
                    return candidate;
                }
            }
            return new RaycastResult();
        }

        protected virtual BaseEventData GetBaseEventData()
        {
            return new BaseEventData(eventSystem);
        }

        public virtual bool IsModuleSupported()
        {
            return true;
        }

        public virtual bool ShouldActivateModule()
        {
            return enabled && gameObject.activeInHierarchy;
        }

        public virtual void ActivateModule()
        {
        }

        public virtual void DeactivateModule()
        {
        }

        public virtual void UpdateModule()
        {
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

        // The pointer data kept for a pointer id; returns whether it was made just now.
        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (!m_PointerData.TryGetValue(id, out data) && create)
            {
                data = new PointerEventData(eventSystem);
                data.pointerId = id;
                m_PointerData.Add(id, data);
                return true;
            }
            return false;
        }

        protected void RemovePointerData(PointerEventData data)
        {
            if (data != null)
            {
                m_PointerData.Remove(data.pointerId);
            }
        }

        protected void ClearSelection()
        {
            BaseEventData baseEventData = GetBaseEventData();
            // Unity first sends pointer-exit for what each pointer hovers; here the pointer data
            // goes with no events.
            m_PointerData.Clear();
            eventSystem.SetSelectedGameObject(null, baseEventData);
        }

        protected void DeselectIfSelectionChanged(GameObject currentOverGo, BaseEventData pointerEvent)
        {
            // Unity compares the nearest select handler from this object up its parents, not the
            // object itself.
            if (currentOverGo != eventSystem.currentSelectedGameObject)
            {
                eventSystem.SetSelectedGameObject(null, pointerEvent);
            }
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract Camera eventCamera { get; }

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }

    // Casts the pointer's ray from its camera into the scene's BoxColliders on the layers the camera draws.
    public class PhysicsRaycaster : BaseRaycaster
    {
        public override Camera eventCamera
        {
            get { return GetComponent<Camera>(); }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Camera cam = eventCamera;
            if (cam == null)
            {
                return;
            }
            Vector3 origin = cam.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y, cam.nearClipPlane));
            Vector3 far = cam.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y, cam.farClipPlane));
            float maxDistance = (far - origin).magnitude;
            Vector3 direction = (far - origin).normalized;
            foreach (BoxCollider box in FindObjectsOfType<BoxCollider>())
            {
                if ((cam.cullingMask & (1 << box.gameObject.layer)) == 0)
                {
                    continue;
                }
                float distance;
                Vector3 normal;
                if (HitBox(box, origin, direction, out distance, out normal) && distance <= maxDistance)
                {
                    RaycastResult result = new RaycastResult();
                    result.gameObject = box.gameObject;
                    result.distance = distance;
                    result.worldPosition = origin + direction * distance;
                    result.worldNormal = normal;
                    resultAppendList.Add(result);
                }
            }
        }

        // Slab test in the box's own space, where the ray keeps its parameter (the world distance).
        private static bool HitBox(BoxCollider box, Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = new Vector3(0f, 0f, 0f);
            Transform t = box.transform;
            Vector3 localOrigin = t.InverseTransformPoint(origin);
            Vector3 localDirection = t.InverseTransformPoint(origin + direction) - localOrigin;
            Vector3 min = box.center - box.size * 0.5f;
            Vector3 max = box.center + box.size * 0.5f;
            float[] o = { localOrigin.x, localOrigin.y, localOrigin.z };
            float[] d = { localDirection.x, localDirection.y, localDirection.z };
            float[] lo = { min.x, min.y, min.z };
            float[] hi = { max.x, max.y, max.z };
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            int enterAxis = -1;
            float enterSign = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(d[axis]) < 1e-9f)
                {
                    if (o[axis] < lo[axis] || o[axis] > hi[axis])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[axis] - o[axis]) / d[axis];
                float t2 = (hi[axis] - o[axis]) / d[axis];
                float sign = -1f;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                    sign = 1f;
                }
                if (t1 > enter)
                {
                    enter = t1;
                    enterAxis = axis;
                    enterSign = sign;
                }
                exit = Math.Min(exit, t2);
            }
            // A ray that starts inside the box does not hit it, as in the physics engine.
            if (enterAxis < 0 || enter > exit || enter < 0f)
            {
                return false;
            }
            distance = enter;
            Vector3 localNormal = new Vector3(enterAxis == 0 ? enterSign : 0f, enterAxis == 1 ? enterSign : 0f, enterAxis == 2 ? enterSign : 0f);
            normal = (t.rotation * localNormal).normalized;
            return true;
        }
    }

    public static class ExecuteEvents
    {
        // The nearest GameObject, from this one up through its parents, with an active handler of type T.
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            if (root == null)
            {
                return null;
            }
            for (Transform node = root.transform; node != null; node = node.parent)
            {
                foreach (Component component in node.gameObject.GetComponents<Component>())
                {
                    if (!(component is T))
                    {
                        continue;
                    }
                    Behaviour behaviour = component as Behaviour;
                    if (behaviour == null || behaviour.isActiveAndEnabled)
                    {
                        return node.gameObject;
                    }
                }
            }
            return null;
        }
    }
}
