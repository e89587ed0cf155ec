// Stands in for Unity's textures, sprites, screen and cursor (UnityEngine), for running the game's scripts without the engine.
using System;
using System.IO;

namespace UnityEngine
{
    // Pixels are RGBA bytes, rows from the bottom up as in Unity, allocated on first use.
    public class Texture : Object
    {
        private byte[] pixels;

        internal Texture(int width, int height)
        {
            Resize(width, height);
        }

        public int width { get; private set; }

        public int height { get; private set; }

        internal byte[] Pixels
        {
            get
            {
                if (pixels == null)
                {
                    pixels = new byte[width * height * 4];
                }
                return pixels;
            }
        }

        internal void Resize(int newWidth, int newHeight)
        {
            width = Math.Max(1, newWidth);
            height = Math.Max(1, newHeight);
            pixels = null;
        }

        // Copies a block of pixels, clipped to both textures.
        internal static void CopyBlock(Texture source, int srcX, int srcY, int w, int h, Texture dest, int destX, int destY)
        {
            for (int row = 0; row < h; row++)
            {
                int sy = srcY + row;
                int dy = destY + row;
                if (sy < 0 || sy >= source.height || dy < 0 || dy >= dest.height)
                {
                    continue;
                }
                for (int col = 0; col < w; col++)
                {
                    int sx = srcX + col;
                    int dx = destX + col;
                    if (sx < 0 || sx >= source.width || dx < 0 || dx >= dest.width)
                    {
                        continue;
                    }
                    Buffer.BlockCopy(source.Pixels, (sy * source.width + sx) * 4, dest.Pixels, (dy * dest.width + dx) * 4, 4);
                }
            }
        }
    }

    public sealed class Texture2D : Texture
    {
        internal TextureFormat format;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : base(width, height)
        {
            format = textureFormat;
        }

        // The pixels are already where reads find them; nothing is uploaded.
        public void Apply()
        {
        }

        // Copies from RenderTexture.active, or from the screen, which is blank.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Texture from = RenderTexture.active;
            if (from == null)
            {
                from = new Texture2D(Screen.width, Screen.height);
            }
            CopyBlock(from, (int)source.xMin, (int)source.yMin, (int)source.width, (int)source.height, this, destX, destY);
        }

        /// <summary>
        /// A colors array shorter than width × height fills only the first pixels here and leaves
        /// the rest as they were, where Unity reports an error.
        /// </summary>
        public void SetPixels32(Color32[] colors)
        {
            byte[] data = Pixels;
            int count = Math.Min(colors.Length, width * height);
            for (int i = 0; i < count; i++)
            {
                data[i * 4] = colors[i].r;
                data[i * 4 + 1] = colors[i].g;
                data[i * 4 + 2] = colors[i].b;
                data[i * 4 + 3] = colors[i].a;
            }
        }
    }

    public sealed class Sprite : Object
    {
        internal Texture2D texture;

        internal Sprite(string name, Texture2D texture)
        {
            this.name = name;
            this.texture = texture;
        }
    }

    public class RenderTexture : Texture
    {
        internal RenderTexture(int width, int height)
            : base(width, height)
        {
        }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Depth buffer, format and read-write mode are ignored and every call makes a new texture,
        /// where Unity hands out pooled ones; ReleaseTemporary has no pool to return to.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            return new RenderTexture(width, height);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public static class Graphics
    {
        // Scales the source into the destination (nearest pixel); a null destination is the screen, which keeps nothing.
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (source == null || dest == null)
            {
                return;
            }
            byte[] from = source.Pixels;
            byte[] to = dest.Pixels;
            for (int y = 0; y < dest.height; y++)
            {
                int sy = y * source.height / dest.height;
                for (int x = 0; x < dest.width; x++)
                {
                    int sx = x * source.width / dest.width;
                    Buffer.BlockCopy(from, (sy * source.width + sx) * 4, to, (y * dest.width + x) * 4, 4);
                }
            }
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            int w = tex.width;
            int h = tex.height;
            byte[] rgb = new byte[w * h * 3];
            byte[] data = tex.Pixels;
            for (int y = 0; y < h; y++)
            {
                int srcRow = (h - 1 - y) * w;
                for (int x = 0; x < w; x++)
                {
                    int s = (srcRow + x) * 4;
                    int d = (y * w + x) * 3;
                    rgb[d] = data[s];
                    rgb[d + 1] = data[s + 1];
                    rgb[d + 2] = data[s + 2];
                }
            }
            using MemoryStream stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(rgb, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, quality);
            return stream.ToArray();
        }

        // Decodes PNG or JPG data into the texture, resizing it to the image; false when the data is not an image.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            tex.Resize(image.Width, image.Height);
            byte[] pixels = tex.Pixels;
            int rowBytes = image.Width * 4;
            for (int y = 0; y < image.Height; y++)
            {
                Buffer.BlockCopy(image.Data, (image.Height - 1 - y) * rowBytes, pixels, y * rowBytes, rowBytes);
            }
            return true;
        }

        // Reads an image's size without decoding it; null when the data is not an image.
        internal static Texture2D PlaceholderFor(byte[] data)
        {
            try
            {
                using MemoryStream stream = new MemoryStream(data);
                StbImageSharp.ImageInfo? info = StbImageSharp.ImageInfo.FromStream(stream);
                if (info.HasValue)
                {
                    return new Texture2D(info.Value.Width, info.Value.Height);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }

    public static class ScreenCapture
    {
        public static Texture2D CaptureScreenshotAsTexture()
        {
            // Every byte of this texture is zero, since nothing is rendered; Unity's holds the
            // last rendered frame.
            return new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        }
    }

    public static class Screen
    {
        internal const int DisplayWidth = 1920;
        internal const int DisplayHeight = 1080;

        public static int width { get; private set; } = DisplayWidth;

        public static int height { get; private set; } = DisplayHeight;

        internal static FullScreenMode fullScreenMode = FullScreenMode.FullScreenWindow;

        // The display's resolution, which stays put while the window changes size.
        public static Resolution currentResolution
        {
            // Always 1920 × 1080 here, unlike Unity, which reports the real display.
            get { return new Resolution { width = DisplayWidth, height = DisplayHeight }; }
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // The new size shows in width and height at once here, while Unity applies a
            // resolution change only after the current frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        internal static bool fullScreen
        {
            get { return fullScreenMode != FullScreenMode.Windowed; }
        }

        internal static void ResetState()
        {
            width = DisplayWidth;
            height = DisplayHeight;
            fullScreenMode = FullScreenMode.FullScreenWindow;
        }
    }

    public static class Cursor
    {
        internal static Texture2D cursorTexture;
        internal static Vector2 cursorHotspot;
        internal static CursorMode cursorMode;

        public static bool visible { get; set; } = true;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            cursorTexture = texture;
            cursorHotspot = hotspot;
            Cursor.cursorMode = cursorMode;
        }

        internal static void ResetState()
        {
            visible = true;
            cursorTexture = null;
            cursorHotspot = Vector2.zero;
            cursorMode = CursorMode.Auto;
        }
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }

        public static int vSyncCount { get; set; } = 1;
    }
}
