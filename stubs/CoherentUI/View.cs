// Part of the stand-in for Coherent UI Mobile (the HTML UI renderer): the view's script side and its
// listener. Each call that the app makes into the page (TriggerEvent, ExecuteScript, Load) is printed
// on standard output, one line a call (PageHost). The page's calls reach what was bound under their
// name with BindCall (one handler, which may answer) or RegisterForEvent (any number of handlers).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Coherent.UI.Mobile
{
    // A response header of a loaded page; the app only passes the (empty) array along.
    public struct HTTPHeader
    {
    }

    public class View
    {
        private readonly CoherentUIView owner;
        private readonly Dictionary<string, Delegate> calls = new Dictionary<string, Delegate>();
        private readonly Dictionary<string, List<Delegate>> events = new Dictionary<string, List<Delegate>>();

        internal View(CoherentUIView owner)
        {
            this.owner = owner;
        }

        public void Load(string path)
        {
            PageHost.PrintCall("Load", new object[] { path });
            owner.Load(path);
        }

        public void ExecuteScript(string script)
        {
            PageHost.PrintCall("ExecuteScript", new object[] { script });
        }

        public void TriggerEvent(string name, params object[] args)
        {
            PageHost.PrintCall(name, args);
        }

        public void BindCall(string name, Delegate handler)
        {
            calls[name] = handler;
        }

        public void RegisterForEvent(string name, Delegate handler)
        {
            List<Delegate> handlers;
            if (!events.TryGetValue(name, out handlers))
            {
                handlers = new List<Delegate>();
                events[name] = handlers;
            }
            handlers.Add(handler);
        }

        // A page that goes away takes its bindings with it.
        internal void ReleaseBindings()
        {
            calls.Clear();
            events.Clear();
        }

        // One call from the page: its name, then its arguments.
        internal void ReceiveCall(string line)
        {
            List<string> words = PageHost.SplitCall(line);
            if (words.Count == 0)
            {
                return;
            }
            string name = words[0];
            List<string> args = words.GetRange(1, words.Count - 1);

            Delegate call;
            List<Delegate> handlers;
            if (calls.TryGetValue(name, out call))
            {
                object result;
                if (Invoke(name, call, args, out result) && call.Method.ReturnType != typeof(void))
                {
                    PageHost.PrintAnswer(name, result);
                }
            }
            else if (events.TryGetValue(name, out handlers))
            {
                object result;
                foreach (Delegate handler in handlers.ToArray())
                {
                    Invoke(name, handler, args, out result);
                }
            }
            else
            {
                PageHost.PrintNotRegistered(name);
            }
        }

        private static bool Invoke(string name, Delegate handler, List<string> args, out object result)
        {
            result = null;
            object[] values;
            try
            {
                values = PageHost.ConvertArguments(handler.GetType().GetMethod("Invoke").GetParameters(), args);
            }
            catch (Exception e)
            {
                PageHost.PrintBadArguments(name, e.Message);
                return false;
            }
            try
            {
                result = handler.DynamicInvoke(values);
                return true;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return false;
            }
        }
    }

    public class UnityViewListener
    {
        public event Action<View> ViewCreated;
        public event Action<int, string, bool, int, HTTPHeader[]> FinishLoad;
        public event Action<int, string, bool, string> FailLoad;
        public event Action<int, string, bool> ReadyForBindings;
        public event Action<int, string, bool> BindingsReleased;

        internal void RaiseViewCreated(View view)
        {
            if (ViewCreated != null)
            {
                ViewCreated(view);
            }
        }

        internal void RaiseFinishLoad(int frameId, string path, bool isMainFrame, int statusCode, HTTPHeader[] headers)
        {
            if (FinishLoad != null)
            {
                FinishLoad(frameId, path, isMainFrame, statusCode, headers);
            }
        }

        internal void RaiseFailLoad(int frameId, string path, bool isMainFrame, string error)
        {
            if (FailLoad != null)
            {
                FailLoad(frameId, path, isMainFrame, error);
            }
        }

        internal void RaiseReadyForBindings(int frameId, string path, bool isMainFrame)
        {
            if (ReadyForBindings != null)
            {
                ReadyForBindings(frameId, path, isMainFrame);
            }
        }

        internal void RaiseBindingsReleased(int frameId, string path, bool isMainFrame)
        {
            if (BindingsReleased != null)
            {
                BindingsReleased(frameId, path, isMainFrame);
            }
        }
    }

    // Touches that reach the page. This stand-in's page renders nothing, so it lets every touch of the engine through.
    public static class InputManager
    {
        public struct CoherentTouch
        {
            public int fingerId;
            public TouchPhase phase;
        }

        public static int TouchesCount
        {
            get { return Input.touchCount; }
        }

        public static CoherentTouch GetTouch(int index)
        {
            Touch touch = Input.GetTouch(index);
            return new CoherentTouch { fingerId = touch.fingerId, phase = touch.phase };
        }
    }
}
