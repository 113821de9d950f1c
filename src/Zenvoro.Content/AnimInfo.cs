/*
 * Describes one named animation clip as a key frame range plus a Unity wrap mode. Its public
 * fields can be changed directly or all at once through SetData, while the IAnimInfo properties
 * give read-only access to the same values.
 */
using UnityEngine;

namespace Zenvoro.Content
{
    /// <summary>
    /// Anim info.
    /// AnimInfo.cs
    /// </summary>
    public class AnimInfo
        : IAnimInfo
    {
        /// <summary>
        /// These fields share their names with the explicitly implemented IAnimInfo properties, so
        /// code holding only an IAnimInfo sees getters over these fields.
        /// </summary>
        public string AnimName;
        public int StartKeyFrame;
        public int EndKeyFrame;
        public UnityEngine.WrapMode WrapType;

        /// <summary>
        /// Uses WrapMode.Default when no wrap mode is given.
        /// </summary>
        public AnimInfo(string AnimName, int StartKeyFrame, int EndKeyFrame)
            : this(AnimName, StartKeyFrame, EndKeyFrame, WrapMode.Default)
        { }

        public AnimInfo(string AnimName, int StartKeyFrame, int EndKeyFrame, UnityEngine.WrapMode WrapType)
        {
            SetData(AnimName, StartKeyFrame, EndKeyFrame, WrapType);
        }

        string IAnimInfo.AnimName
        {
            get
            {
                return AnimName;
            }
        }

        int IAnimInfo.StartKeyFrame
        {
            get
            {
                return StartKeyFrame;
            }
        }

        int IAnimInfo.EndKeyFrame
        {
            get
            {
                return EndKeyFrame;
            }
        }

        UnityEngine.WrapMode IAnimInfo.WrapType
        {
            get
            {
                return WrapType;
            }
        }

        public void SetData(string AnimName, int StartKeyFrame, int EndKeyFrame, UnityEngine.WrapMode WrapType)
        {
            this.AnimName = AnimName;
            this.StartKeyFrame = StartKeyFrame;
            this.EndKeyFrame = EndKeyFrame;
            this.WrapType = WrapType;
        }
    }
}
