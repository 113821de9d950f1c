using UnityEngine;

namespace Zenvoro.Content
{
    /// <summary>
    /// Which anim of a sequence to play, how it wraps, how fast, and from where (0..1 of its range).
    /// </summary>
    public class AnimPlayInstruction
        : IAnimPlayInstruction
    {
        /// <summary>
        /// WrapMode.Default means the anim's own wrap mode is used; speed scales the frame rate, 1
        /// keeps it.
        /// </summary>
        public AnimPlayInstruction(string name, WrapMode wrapping, float speed)
        {
            Name = name;
            Wrapping = wrapping;
            Speed = speed;
        }

        public string Name { get; private set; }
        public WrapMode Wrapping { get; private set; }
        public float Speed { get; private set; }
        public float NormalizedTime { get; private set; }
    }
}
