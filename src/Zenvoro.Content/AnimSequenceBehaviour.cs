/*
 * Plays named frame ranges from an anim manifest by advancing a floating frame counter each
 * Update. PlayAnim either starts an anim now and drops the queue, or appends to a queue from which
 * one item starts whenever an anim finishes. Each step raises the manifest events whose key frames
 * were crossed, both as SendMessage calls on the GameObject and through
 * AnimationEventReceivedEvent. The manifest is parsed from AnimManifestText on first use.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenvoro.Content
{
    /// <summary>
    /// Plays the named anims of an object's animation timeline, as its anim manifest (AnimManifest text) cuts it:
    /// an anim is a range of key frames with a wrap mode, played at FrameRate frames a second; the manifest's events
    /// are sent (by function name) and raised as their key frames are passed.
    /// </summary>
    public class AnimSequenceBehaviour : MonoBehaviour, IAnimSequence
    {
        public enum AnimEnableDisableType
        {
            Resume
        }

        // what the sequence does when its object is disabled and enabled again
        public AnimEnableDisableType SequenceBehaviour = AnimEnableDisableType.Resume;
        public string AnimManifestText;
        public float FrameRate = 30f;

        private AnimManifest manifest;
        private IAnimInfo playing;
        private IAnimPlayInstruction instruction;
        private float frame;
        /// <summary>
        /// +1 forward, -1 while a PingPong anim runs back; set to +1 at each start.
        /// </summary>
        private float direction;
        /// <summary>
        /// Cleared whenever an anim is started through PlayAnim, whether by PlayNow or because
        /// nothing was playing.
        /// </summary>
        private readonly List<IAnimPlayInstruction> queued = new List<IAnimPlayInstruction>();

        public event AnimSequence_StartedAnimDelegate AnimationStartedEvent = delegate {};
        public event AnimSequence_FinishedAnimDelegate AnimationFinishedEvent = delegate {};
        public event AnimSequence_AnimEventDelegate AnimationEventReceivedEvent = delegate {};

        public bool HasAnimOfName(string name)
        {
            return FindAnim(name) != null;
        }

        public void PlayAnim(string name, QueueMode queue)
        {
            PlayAnim(new AnimPlayInstruction(name, WrapMode.Default, 1f), queue);
        }

        public void PlayAnim(IAnimPlayInstruction instructions)
        {
            PlayAnim(instructions, QueueMode.PlayNow);
        }

        public void PlayAnim(IAnimPlayInstruction instructions, QueueMode queue)
        {
            if (instructions == null || FindAnim(instructions.Name) == null)
            {
                Debug.LogWarning("AnimSequenceBehaviour: no anim '" + (instructions == null ? null : instructions.Name) + "' on " + name);
                return;
            }

            // With nothing playing, a queued request starts at once instead of waiting.
            if (queue == QueueMode.PlayNow || playing == null)
            {
                queued.Clear();
                StartAnim(instructions);
            }
            else
            {
                queued.Add(instructions);
            }
        }

        void Update()
        {
            if (playing == null)
                return;

            float from = frame;
            // Example: at 30 frames a second, speed 1 and a 0.02 s frame time the counter moves
            // 0.6 frames, and events in that span fire before any wrap.
            frame += Time.deltaTime * FrameRate * instruction.Speed * direction;
            RaiseEventsBetween(from, frame);

            int start = playing.StartKeyFrame, end = playing.EndKeyFrame;
            if (frame <= end && frame >= start)
                return;

            switch (WrapOf(instruction, playing))
            {
                case WrapMode.Loop:
                    // Loop carries the overshoot round: range 10..40 with frame 41.5 forward gives
                    // 11.5, and events in (9.999, 11.5] fire, the 0.001 letting a key frame
                    // exactly on start count.
                    frame = direction > 0 ? start + (frame - end) : end - (start - frame);
                    RaiseEventsBetween(direction > 0 ? start - 0.001f : end + 0.001f, frame);
                    break;
                case WrapMode.PingPong:
                    direction = -direction;
                    // PingPong reverses and clamps back into range, dropping the overshoot.
                    frame = Mathf.Max(start, Mathf.Min(end, frame));
                    break;
                default:
                    string finished = playing.AnimName;
                    // Cleared before the finished event so a handler can call PlayAnim; if it
                    // starts one, that call already cleared the queue and the check below skips
                    // it.
                    playing = null;
                    instruction = null;
                    AnimationFinishedEvent(this, finished);
                    if (playing == null && queued.Count > 0)
                    {
                        IAnimPlayInstruction next = queued[0];
                        queued.RemoveAt(0);
                        StartAnim(next);
                    }
                    break;
            }
        }

        private void StartAnim(IAnimPlayInstruction instructions)
        {
            playing = FindAnim(instructions.Name);
            instruction = instructions;
            direction = 1f;
            // Starts NormalizedTime of the way through the range, then fires events on that exact
            // frame by checking a tiny span before it.
            frame = playing.StartKeyFrame + instructions.NormalizedTime * (playing.EndKeyFrame - playing.StartKeyFrame);
            AnimationStartedEvent(this, playing.AnimName);
            RaiseEventsBetween(frame - 0.001f, frame);
        }

        private void RaiseEventsBetween(float from, float to)
        {
            IAnimInfo anim = playing;
            foreach (IAnimEventData data in Manifest.AnimEventInfos.Where(e => e.AnimName == anim.AnimName).ToArray())
            {
                // the frame moved from is left out, the frame moved to taken in, whichever way the anim plays
                if (from < to ? data.KeyFrame > from && data.KeyFrame <= to : data.KeyFrame >= to && data.KeyFrame < from)
                {
                    AnimationEvent animEvent = new AnimationEvent();
                    animEvent.functionName = data.FunctionName;
                    animEvent.intParameter = data.IntParam;
                    animEvent.floatParameter = data.FloatParam;
                    animEvent.stringParameter = data.StringParam;
                    animEvent.objectReferenceParameter = data.ObjectParam;
                    // Seconds from the anim's first key frame, e.g. key frame 45 in an anim
                    // starting at 15 at 30 fps gives 1 s.
                    animEvent.time = (data.KeyFrame - anim.StartKeyFrame) / FrameRate;

                    gameObject.SendMessage(data.FunctionName, animEvent, SendMessageOptions.DontRequireReceiver);
                    AnimationEventReceivedEvent(this, anim.AnimName, animEvent);
                }
            }
        }

        private static WrapMode WrapOf(IAnimPlayInstruction instructions, IAnimInfo anim)
        {
            // Default in the instruction defers to the manifest's wrap type for the anim.
            return instructions.Wrapping != WrapMode.Default ? instructions.Wrapping : anim.WrapType;
        }

        private IAnimInfo FindAnim(string animName)
        {
            return Manifest.AnimInfos.FirstOrDefault(a => a.AnimName == animName);
        }

        private AnimManifest Manifest
        {
            get
            {
                if (manifest == null)
                    manifest = AnimManifest.ManifestFromText(AnimManifestText ?? string.Empty);
                return manifest;
            }
        }
    }
}
