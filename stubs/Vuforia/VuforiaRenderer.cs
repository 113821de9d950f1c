// Part of the stand-in for the Vuforia SDK: the video background renderer. With no camera running there is
// no video background: no texture, no video info, and a texture handed to it is refused.
using UnityEngine;

namespace Vuforia
{
    public interface IVideoBackgroundEventHandler
    {
        void OnVideoBackgroundConfigChanged();
    }

    public class VuforiaRenderer
    {
        private static readonly VuforiaRenderer instance = new VuforiaRenderer();

        public enum VideoBackgroundReflection
        {
            DEFAULT,
            ON
        }

        public struct Vec2I
        {
            public int x;
            public int y;
        }

        public struct VideoTextureInfo
        {
            public Vec2I textureSize;
            public Vec2I imageSize;
        }

        public static VuforiaRenderer Instance
        {
            get { return instance; }
        }

        public Texture2D VideoBackgroundTexture
        {
            get { return null; }
        }

        public bool IsVideoBackgroundInfoAvailable()
        {
            return false;
        }

        public VideoTextureInfo GetVideoTextureInfo()
        {
            return new VideoTextureInfo();
        }

        public bool SetVideoBackgroundTexture(Texture2D texture, int nativeTextureID)
        {
            return false;
        }
    }
}
