// Part of the stand-in for the Unity engine: the part of UnityEngine.EventSystems that the app
// names (the event system, pointer data, raycast results and handler lookup).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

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
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        private GameObject hitObject;

        public Vector3 worldPosition;
        public Vector3 worldNormal;

        public GameObject gameObject
        {
            get { return hitObject; }
            set { hitObject = value; }
        }
    }

    public class PhysicsRaycaster : MonoBehaviour
    {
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
