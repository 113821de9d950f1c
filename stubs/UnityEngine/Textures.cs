// Part of the stand-in for the Unity engine: textures. Texture2D and RenderTexture keep their pixels
// on the CPU (rows bottom-up, as in Unity); PNG/JPEG go through StbImageSharp and StbImageWriteSharp.
// Nothing is rendered, so the screen reads back as a black frame.

using System;
using System.IO;
using System.Threading;

namespace UnityEngine
{
    public class Texture : Object
    {
        private static long lastNativeId;

        private readonly IntPtr nativeId = new IntPtr(Interlocked.Increment(ref lastNativeId));

        // width * height pixels, row 0 at the bottom; null for textures with no CPU copy.
        internal Color32[] pixels;

        public int width { get; protected set; }

        public int height { get; protected set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        // A number that stands for the GPU handle: unique per texture and fixed for its life.
        public IntPtr GetNativeTexturePtr()
        {
            return nativeId;
        }

        internal void Allocate(int newWidth, int newHeight, Color32 fill)
        {
            if (newWidth < 0 || newHeight < 0)
            {
                throw new ArgumentException("Texture dimensions must not be negative.");
            }
            width = newWidth;
            height = newHeight;
            pixels = new Color32[newWidth * newHeight];
            if (fill.r != 0 || fill.g != 0 || fill.b != 0 || fill.a != 0)
            {
                Array.Fill(pixels, fill);
            }
        }

        // Copies a block of pixels between two bottom-up buffers, clipped to both.
        internal static void CopyBlock(Color32[] src, int srcWidth, int srcHeight, int srcX, int srcY, int blockWidth, int blockHeight,
            Color32[] dst, int dstWidth, int dstHeight, int dstX, int dstY)
        {
            if (srcX < 0)
            {
                dstX -= srcX;
                blockWidth += srcX;
                srcX = 0;
            }
            if (srcY < 0)
            {
                dstY -= srcY;
                blockHeight += srcY;
                srcY = 0;
            }
            if (dstX < 0)
            {
                srcX -= dstX;
                blockWidth += dstX;
                dstX = 0;
            }
            if (dstY < 0)
            {
                srcY -= dstY;
                blockHeight += dstY;
                dstY = 0;
            }
            blockWidth = Math.Min(blockWidth, Math.Min(srcWidth - srcX, dstWidth - dstX));
            blockHeight = Math.Min(blockHeight, Math.Min(srcHeight - srcY, dstHeight - dstY));
            for (int row = 0; row < blockHeight; row++)
            {
                Array.Copy(src, (srcY + row) * srcWidth + srcX, dst, (dstY + row) * dstWidth + dstX, Math.Max(0, blockWidth));
            }
        }

        // A texel index brought inside 0..size-1 by the wrap mode.
        internal static int Wrap(int texel, int size, TextureWrapMode wrapMode)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                return Math.Clamp(texel, 0, size - 1);
            }
            int wrapped = texel % size;
            return wrapped < 0 ? wrapped + size : wrapped;
        }
    }

    public class Texture2D : Texture
    {
        private TextureFormat textureFormat;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// The mipmap argument is ignored: the texture keeps a single level, where Unity allocates
        /// a full mip chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            textureFormat = format;
            Allocate(width, height, HasAlpha(format) ? default(Color32) : new Color32(0, 0, 0, 255));
        }

        // Replaces size and pixels with the decoded PNG or JPEG; on bad data the texture is left as it was.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (image == null || image.Data == null || image.Width <= 0 || image.Height <= 0)
            {
                return false;
            }
            bool isPng = data.Length > 4 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G';
            textureFormat = isPng ? TextureFormat.ARGB32 : TextureFormat.RGB24;
            Allocate(image.Width, image.Height, default(Color32));
            byte[] rgba = image.Data;
            for (int y = 0; y < image.Height; y++)
            {
                int srcRow = (image.Height - 1 - y) * image.Width * 4;
                int dstRow = y * image.Width;
                for (int x = 0; x < image.Width; x++)
                {
                    int s = srcRow + x * 4;
                    pixels[dstRow + x] = new Color32(rgba[s], rgba[s + 1], rgba[s + 2], rgba[s + 3]);
                }
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            bool withAlpha = HasAlpha(textureFormat);
            int channels = withAlpha ? 4 : 3;
            byte[] raw = new byte[width * height * channels];
            for (int y = 0; y < height; y++)
            {
                int srcRow = (height - 1 - y) * width;
                int dstRow = y * width * channels;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[srcRow + x];
                    int d = dstRow + x * channels;
                    raw[d] = c.r;
                    raw[d + 1] = c.g;
                    raw[d + 2] = c.b;
                    if (withAlpha)
                    {
                        raw[d + 3] = c.a;
                    }
                }
            }
            using (MemoryStream stream = new MemoryStream())
            {
                StbImageWriteSharp.ImageWriter writer = new StbImageWriteSharp.ImageWriter();
                StbImageWriteSharp.ColorComponents components = withAlpha
                    ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha
                    : StbImageWriteSharp.ColorComponents.RedGreenBlue;
                writer.WritePng(raw, width, height, components, stream);
                return stream.ToArray();
            }
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
            {
                throw new ArgumentException("SetPixels32 called with an array of the wrong size.");
            }
            Array.Copy(colors, pixels, pixels.Length);
            DropAlphaIfOpaque();
        }

        public Color GetPixel(int x, int y)
        {
            if (width == 0 || height == 0)
            {
                return Color.clear;
            }
            x = Wrap(x, width, wrapMode);
            y = Wrap(y, height, wrapMode);
            Color32 c = pixels[y * width + x];
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
            {
                return;
            }
            Color32 c = Graphics.ToColor32(color);
            if (!HasAlpha(textureFormat))
            {
                c.a = 255;
            }
            pixels[y * width + x] = c;
        }

        // The CPU copy is the texture, so there is nothing to upload.
        public void Apply(bool updateMipmaps = true)
        {
        }

        // Copies the rect (pixels, origin bottom-left) of the active render texture, or of the screen
        // when none is active, to (destX, destY) of this texture.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture target = RenderTexture.active;
            Color32[] src;
            int srcWidth;
            int srcHeight;
            if (!ReferenceEquals(target, null) && target.pixels != null)
            {
                src = target.pixels;
                srcWidth = target.width;
                srcHeight = target.height;
            }
            else
            {
                srcWidth = Math.Max(0, Screen.width);
                srcHeight = Math.Max(0, Screen.height);
                src = new Color32[srcWidth * srcHeight];
                Array.Fill(src, new Color32(0, 0, 0, 255));
            }
            int srcX = (int)Math.Round(source.x);
            int srcY = (int)Math.Round(source.y);
            int blockWidth = (int)Math.Round(source.width);
            int blockHeight = (int)Math.Round(source.height);
            CopyBlock(src, srcWidth, srcHeight, srcX, srcY, blockWidth, blockHeight, pixels, width, height, destX, destY);
            DropAlphaIfOpaque();
        }

        private void DropAlphaIfOpaque()
        {
            if (HasAlpha(textureFormat))
            {
                return;
            }
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i].a = 255;
            }
        }

        private static bool HasAlpha(TextureFormat format)
        {
            return format != TextureFormat.RGB24 && format != TextureFormat.RGB565;
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Internal here, so the only way to get a render texture is GetTemporary, whereas Unity's
        /// RenderTexture also has public constructors.
        /// </summary>
        internal RenderTexture(int width, int height)
        {
            Allocate(width, height, default(Color32));
        }

        // The render target that ReadPixels reads from; null is the screen.
        public static RenderTexture active { get; set; }

        /// <summary>
        /// Always makes a new texture in this stub, where Unity hands back a pooled one when a
        /// released texture with matching settings is free.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height)
        {
            return new RenderTexture(width, height);
        }

        /// <summary>
        /// Does nothing in this stub, where Unity returns the texture to its temporary pool for
        /// reuse.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public class Cubemap : Texture
    {
    }

    // The device camera's picture. There is no camera device: the texture never plays.
    public class WebCamTexture : Texture
    {
        public bool isPlaying
        {
            get { return false; }
        }

        public void Play()
        {
        }

        public void Stop()
        {
        }
    }
}
