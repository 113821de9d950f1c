// Part of the stand-in for the Unity engine: Component, Behaviour and MonoBehaviour
// (components attached to a GameObject, enabled state, coroutines, Invoke and SendMessage).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public class Component : Object
    {
        // Set by GameObject while it creates a component, so the component knows its owner
        // from the start of its constructor body.
        [ThreadStatic]
        internal static GameObject attachingTo;

        private GameObject owner;

        public Component()
        {
            owner = attachingTo;
        }

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner == null ? null : owner.transform; }
        }

        internal override string GetObjectName()
        {
            return ReferenceEquals(owner, null) ? base.GetObjectName() : owner.name;
        }

        internal override void SetObjectName(string value)
        {
            if (ReferenceEquals(owner, null))
            {
                base.SetObjectName(value);
            }
            else
            {
                owner.name = value;
            }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return owner.GetComponent(type);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return owner.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }

        public void SendMessage(string methodName, object value)
        {
            owner.SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            owner.SendMessage(methodName, value, options);
        }

        // Removes the component from its GameObject, after OnDisable and OnDestroy.
        internal override void DestroyNow()
        {
            if (isDestroyed)
            {
                return;
            }
            Behaviour behaviour = this as Behaviour;
            if (behaviour != null)
            {
                behaviour.isBeingDestroyed = true;
                PlayerLoop.RefreshBehaviour(behaviour);
                MonoBehaviour script = this as MonoBehaviour;
                if (script != null && script.wasAwoken)
                {
                    Messages.Send(script, "OnDestroy");
                }
            }
            if (!ReferenceEquals(owner, null))
            {
                owner.components.Remove(this);
            }
            MarkDestroyed();
        }

        // Marks the component dead and drops it from the player loop, without any message.
        internal void MarkDestroyed()
        {
            isDestroyed = true;
            MonoBehaviour script = this as MonoBehaviour;
            if (script != null)
            {
                PlayerLoop.RemoveBehaviour(script);
            }
        }
    }

    public class Behaviour : Component
    {
        private bool enabledFlag = true;

        // OnEnable has run and OnDisable has not run since.
        internal bool isRunning;
        internal bool wasAwoken;
        internal bool isBeingDestroyed;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                if (!ReferenceEquals(gameObject, null))
                {
                    PlayerLoop.RefreshBehaviour(this);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return isRunning; }
        }

        // Sets the flag without any message; used while cloning.
        internal void SetEnabledSilently(bool value)
        {
            enabledFlag = value;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool wasStarted;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // A null routine is logged and gives null here, whereas Unity throws a
            // NullReferenceException.
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: the routine is null.");
                return null;
            }
            if (!IsAlive(this) || ReferenceEquals(gameObject, null) || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            coroutine.Step();
            if (!coroutine.isFinished)
            {
                PlayerLoop.AddCoroutine(coroutine);
            }
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.owner, this))
            {
                routine.Stop();
            }
        }

        public void Invoke(string methodName, float time)
        {
            if (Messages.Find(GetType(), methodName) == null)
            {
                Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            PlayerLoop.AddInvoke(this, methodName, time);
        }
    }
}
