// Part of the stand-in for the Unity engine: the player loop of the editor's play mode
// (live scene objects, lifecycle messages found by name, coroutines, Invoke timers, deferred destroys).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    internal static class PlayerLoop
    {
        private sealed class InvokeTimer
        {
            public MonoBehaviour owner;
            public string methodName;
            public float time;
            public int frame;
        }

        // Unity caps the time step of a slow frame the same way.
        private const float MaximumDeltaTime = 1f / 3f;

        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<InvokeTimer> invokes = new List<InvokeTimer>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static long lastFrameEnd;
        private static bool inFrame;

        // The frame that code running now belongs to: between frames, the one just finished.
        internal static int CurrentFrame
        {
            get { return inFrame ? Time.frameCount : Time.frameCount - 1; }
        }

        // ---- Registration ----

        internal static void AddGameObject(GameObject gameObject)
        {
            gameObjects.Add(gameObject);
        }

        internal static void RemoveGameObject(GameObject gameObject)
        {
            gameObjects.Remove(gameObject);
        }

        internal static List<GameObject> GameObjectsSnapshot()
        {
            return new List<GameObject>(gameObjects);
        }

        internal static void AddBehaviour(MonoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
        }

        internal static void RemoveBehaviour(MonoBehaviour behaviour)
        {
            behaviours.Remove(behaviour);
            StopCoroutines(behaviour);
            invokes.RemoveAll(timer => ReferenceEquals(timer.owner, behaviour));
        }

        internal static void AddCoroutine(Coroutine coroutine)
        {
            coroutines.Add(coroutine);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in coroutines)
            {
                if (ReferenceEquals(coroutine.owner, owner))
                {
                    coroutine.Stop();
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float delay)
        {
            invokes.Add(new InvokeTimer { owner = owner, methodName = methodName, time = Time.time + delay, frame = CurrentFrame });
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!destroyQueue.Contains(obj))
            {
                destroyQueue.Add(obj);
            }
        }

        // ---- Activation ----

        // Brings a behaviour's messages in line with its state: Awake once its GameObject is
        // active, then OnEnable or OnDisable as it starts or stops running.
        internal static void RefreshBehaviour(Behaviour behaviour)
        {
            GameObject owner = behaviour.gameObject;
            if (!Object.IsAlive(behaviour) || ReferenceEquals(owner, null))
            {
                return;
            }
            MonoBehaviour script = behaviour as MonoBehaviour;
            if (!behaviour.wasAwoken && owner.activeInHierarchy && !behaviour.isBeingDestroyed)
            {
                behaviour.wasAwoken = true;
                if (script != null)
                {
                    Messages.Send(script, "Awake");
                }
            }
            bool shouldRun = Object.IsAlive(behaviour) && behaviour.enabled && !behaviour.isBeingDestroyed && owner.activeInHierarchy;
            if (shouldRun && !behaviour.isRunning)
            {
                behaviour.isRunning = true;
                if (script != null)
                {
                    Messages.Send(script, "OnEnable");
                }
            }
            else if (!shouldRun && behaviour.isRunning)
            {
                behaviour.isRunning = false;
                if (script != null)
                {
                    Messages.Send(script, "OnDisable");
                }
            }
            if (script != null && !owner.activeInHierarchy)
            {
                StopCoroutines(script);
            }
        }

        // Refreshes every behaviour of a GameObject and of its descendants, parents first.
        internal static void RefreshHierarchy(GameObject gameObject)
        {
            if (!Object.IsAlive(gameObject))
            {
                return;
            }
            foreach (Component component in gameObject.components.ToArray())
            {
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null)
                {
                    RefreshBehaviour(behaviour);
                }
            }
            Transform transform = gameObject.transform;
            Transform[] children = new Transform[transform.childCount];
            for (int i = 0; i < children.Length; i++)
            {
                children[i] = transform.GetChild(i);
            }
            foreach (Transform child in children)
            {
                RefreshHierarchy(child.gameObject);
            }
        }

        // ---- The frame ----

        internal static void RunFrame()
        {
            if (inFrame)
            {
                throw new InvalidOperationException("EngineHost.RunFrame was called from inside a frame.");
            }
            inFrame = true;
            try
            {
                if (lastFrameEnd == 0)
                {
                    lastFrameEnd = Stopwatch.GetTimestamp();
                }
                SceneManagement.SceneManager.LoadPendingScenes();

                List<MonoBehaviour> snapshot = new List<MonoBehaviour>(behaviours);
                foreach (MonoBehaviour script in snapshot)
                {
                    if (Object.IsAlive(script) && script.isRunning && !script.wasStarted)
                    {
                        script.wasStarted = true;
                        Messages.Send(script, "Start");
                    }
                }
                foreach (MonoBehaviour script in snapshot)
                {
                    if (Object.IsAlive(script) && script.isRunning && script.wasStarted)
                    {
                        Messages.Send(script, "Update");
                    }
                }

                // No FixedUpdate or LateUpdate is sent anywhere in this frame, whereas Unity sends
                // FixedUpdate zero or more times per frame before Update and LateUpdate once after
                // it.
                RunInvokes();
                ResumeCoroutines(false);
                RunCameraCallbacks();

                // OnGUI is sent once per frame here; Unity calls OnGUI once per GUI event, so it
                // usually runs several times in a frame (at least a layout pass and a repaint).
                foreach (MonoBehaviour script in new List<MonoBehaviour>(behaviours))
                {
                    if (Object.IsAlive(script) && script.isRunning)
                    {
                        Messages.Send(script, "OnGUI");
                    }
                }

                ResumeCoroutines(true);
                // Queued destroys take effect only here, after the camera callbacks and OnGUI, so
                // an object destroyed during Update still gets those messages this frame; Unity
                // carries out delayed destroys after the Update loop and before rendering.
                ProcessDestroyQueue();
            }
            finally
            {
                inFrame = false;
            }
            AdvanceTime();
        }

        private static void RunInvokes()
        {
            foreach (InvokeTimer timer in invokes.ToArray())
            {
                if (!Object.IsAlive(timer.owner))
                {
                    invokes.Remove(timer);
                }
                else if (timer.frame < Time.frameCount && Time.time >= timer.time)
                {
                    invokes.Remove(timer);
                    Messages.Send(timer.owner, timer.methodName);
                }
            }
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.isFinished)
                {
                    continue;
                }
                if (!Object.IsAlive(coroutine.owner) || !coroutine.owner.gameObject.activeInHierarchy)
                {
                    coroutine.Stop();
                    continue;
                }
                bool ready = endOfFrame
                    ? coroutine.waitKind == Coroutine.WaitKind.EndOfFrame
                    : coroutine.IsReadyToResume();
                if (ready)
                {
                    coroutine.Step();
                }
            }
            coroutines.RemoveAll(coroutine => coroutine.isFinished);
        }

        // A coroutine that waits for another goes on as soon as that one ends.
        internal static void ResumeWaitersOf(Coroutine finished)
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.isFinished
                    && coroutine.waitKind == Coroutine.WaitKind.OtherCoroutine
                    && ReferenceEquals(coroutine.awaitedCoroutine, finished))
                {
                    coroutine.Step();
                }
            }
        }

        // OnPreCull, OnPreRender and OnPostRender for the behaviours on each enabled camera, by depth.
        private static void RunCameraCallbacks()
        {
            List<Camera> cameras = Camera.EnabledCameras();
            cameras.Sort((a, b) => a.depth.CompareTo(b.depth));
            // Only these three camera messages are sent; with the built-in render pipeline Unity
            // also sends others, such as OnWillRenderObject, OnRenderObject and OnRenderImage.
            string[] callbacks = { "OnPreCull", "OnPreRender", "OnPostRender" };
            foreach (Camera camera in cameras)
            {
                foreach (string callback in callbacks)
                {
                    if (!Object.IsAlive(camera))
                    {
                        break;
                    }
                    foreach (MonoBehaviour script in camera.gameObject.GetComponents<MonoBehaviour>())
                    {
                        if (Object.IsAlive(script) && script.isRunning)
                        {
                            Messages.Send(script, callback);
                        }
                    }
                }
            }
        }

        private static void ProcessDestroyQueue()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] pending = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object obj in pending)
                {
                    if (Object.IsAlive(obj))
                    {
                        obj.DestroyNow();
                    }
                }
            }
        }

        private static void AdvanceTime()
        {
            long now = Stopwatch.GetTimestamp();
            float measured = (float)((now - lastFrameEnd) / (double)Stopwatch.Frequency);
            lastFrameEnd = now;
            float delta = Math.Min(measured, MaximumDeltaTime);
            Time.Advance(delta);
        }

        // Destroys every root GameObject at once (a single-mode scene load).
        internal static void DestroyAllRoots()
        {
            foreach (GameObject gameObject in GameObjectsSnapshot())
            {
                if (Object.IsAlive(gameObject) && gameObject.transform.parent == null)
                {
                    gameObject.DestroyNow();
                }
            }
        }
    }

    // Finds and calls the messages that behaviours implement by name (Awake, Update, ...).
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        private const BindingFlags AnyInstanceMethod =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // The most-derived parameterless method of that name, of any visibility.
        internal static MethodInfo Find(Type type, string name)
        {
            lock (cache)
            {
                MethodInfo found;
                if (cache.TryGetValue((type, name), out found))
                {
                    return found;
                }
                for (Type current = type; current != null && current != typeof(MonoBehaviour); current = current.BaseType)
                {
                    foreach (MethodInfo method in current.GetMethods(AnyInstanceMethod))
                    {
                        if (method.Name == name && method.GetParameters().Length == 0 && !method.IsGenericMethodDefinition)
                        {
                            found = method;
                            break;
                        }
                    }
                    if (found != null)
                    {
                        break;
                    }
                }
                cache[(type, name)] = found;
                return found;
            }
        }

        internal static void Send(MonoBehaviour target, string name)
        {
            MethodInfo method = Find(target.GetType(), name);
            if (method != null)
            {
                // The return value is dropped, so a message written as an iterator, such as an
                // IEnumerator Start, only creates the iterator and its body never runs; Unity runs
                // a Start declared that way as a coroutine.
                Call(method, target, null);
            }
        }

        // Calls a method taking the value (or taking nothing); returns whether one was found.
        internal static bool SendWithValue(MonoBehaviour target, string name, object value)
        {
            for (Type current = target.GetType(); current != null && current != typeof(MonoBehaviour); current = current.BaseType)
            {
                foreach (MethodInfo method in current.GetMethods(AnyInstanceMethod))
                {
                    if (method.Name != name || method.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length == 1 && Accepts(parameters[0].ParameterType, value))
                    {
                        Call(method, target, new object[] { value });
                        return true;
                    }
                    if (parameters.Length == 0)
                    {
                        Call(method, target, null);
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool Accepts(Type parameterType, object value)
        {
            if (value == null)
            {
                return !parameterType.IsValueType || Nullable.GetUnderlyingType(parameterType) != null;
            }
            return parameterType.IsInstanceOfType(value);
        }

        private static void Call(MethodInfo method, MonoBehaviour target, object[] arguments)
        {
            try
            {
                method.Invoke(target, arguments);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
        }
    }
}
