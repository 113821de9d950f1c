// Part of the stand-in for the Unity engine: coroutines and the things they can yield
// (Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// Only isDone is offered here, set once by Complete; Unity's AsyncOperation also has progress
    /// and allowSceneActivation.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        private volatile bool done;

        public bool isDone
        {
            get { return done; }
        }

        internal void Complete()
        {
            done = true;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            OtherCoroutine,
            Operation
        }

        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool isFinished;
        internal WaitKind waitKind;
        internal int yieldFrame;
        internal float resumeTime;
        internal Coroutine awaitedCoroutine;
        internal AsyncOperation awaitedOperation;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            isFinished = true;
            stack.Clear();
        }

        // Whether the thing last yielded lets the coroutine go on now (end-of-frame waits are
        // resumed by the end-of-frame pass only).
        internal bool IsReadyToResume()
        {
            switch (waitKind)
            {
                case WaitKind.NextFrame:
                    return yieldFrame < Time.frameCount;
                case WaitKind.Seconds:
                    return yieldFrame < Time.frameCount && Time.time >= resumeTime;
                case WaitKind.OtherCoroutine:
                    return awaitedCoroutine.isFinished;
                case WaitKind.Operation:
                    return awaitedOperation.isDone;
                default:
                    return false;
            }
        }

        // Runs the routine up to its next yield that has to wait, or to its end.
        internal void Step()
        {
            while (!isFinished)
            {
                if (stack.Count == 0)
                {
                    isFinished = true;
                    PlayerLoop.ResumeWaitersOf(this);
                    return;
                }
                IEnumerator top = stack.Peek();
                bool hasMore;
                try
                {
                    hasMore = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, owner);
                    Stop();
                    return;
                }
                if (isFinished)
                {
                    return;
                }
                if (!hasMore)
                {
                    stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                yieldFrame = PlayerLoop.CurrentFrame;
                if (yielded is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (yielded is Coroutine other)
                {
                    if (other.isFinished)
                    {
                        continue;
                    }
                    waitKind = WaitKind.OtherCoroutine;
                    awaitedCoroutine = other;
                    return;
                }
                if (yielded is WaitForSeconds wait)
                {
                    waitKind = WaitKind.Seconds;
                    resumeTime = Time.time + wait.seconds;
                    return;
                }
                if (yielded is WaitForEndOfFrame)
                {
                    waitKind = WaitKind.EndOfFrame;
                    return;
                }
                if (yielded is AsyncOperation operation)
                {
                    waitKind = WaitKind.Operation;
                    awaitedOperation = operation;
                    return;
                }
                waitKind = WaitKind.NextFrame;
                return;
            }
        }
    }
}
