// Stand-in for the Unity engine (not Unity's code): textures that keep their pixels in memory, PNG
// encoding and decoding through System.Drawing, audio clips that keep their samples, text assets
// read from a Resources folder beside the exe, and fonts.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }

    public enum FilterMode { Point = 0, Bilinear = 1 }

    public enum TextureWrapMode { Clamp = 1 }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        /// Row 0 is the bottom row, as in the engine.
        internal Color32[] pixels;

        /// <summary>
        /// The format and mipChain arguments are ignored: pixels are always kept as Color32 with no
        /// mipmaps, whereas Unity allocates the texture in the given format and, when mipChain is
        /// true, with a mip chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        static Texture2D s_white;

        /// One shared 4x4 white texture.
        public static Texture2D whiteTexture
        {
            get
            {
                if (s_white is null)
                {
                    var t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                    for (int i = 0; i < t.pixels.Length; i++) t.pixels[i] = new Color32(255, 255, 255, 255);
                    s_white = t;
                }
                return s_white;
            }
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
                throw new ArgumentException("SetPixels32: the array must hold width*height colours");
            Array.Copy(colors, pixels, pixels.Length);
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
                throw new ArgumentException("SetPixels: the array must hold width*height colours");
            for (int i = 0; i < pixels.Length; i++) pixels[i] = colors[i];
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        /// <summary>
        /// Does nothing in this stub, since the pixels live only in memory; in Unity, Apply uploads
        /// the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        /// There is no frame buffer to read from, so the pixels stay as they are.
        public void ReadPixels(Rect source, int destX, int destY) { }

        internal void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color32[w * h];
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            using (var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            {
                var data = bmp.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                try
                {
                    var row = new byte[w * 4];
                    for (int y = 0; y < h; y++)
                    {
                        // Bitmap row 0 is the top, texture row 0 the bottom.
                        int src = (h - 1 - y) * w;
                        for (int x = 0; x < w; x++)
                        {
                            Color32 c = tex.pixels[src + x];
                            row[x * 4] = c.b; row[x * 4 + 1] = c.g; row[x * 4 + 2] = c.r; row[x * 4 + 3] = c.a;
                        }
                        Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                    }
                }
                finally { bmp.UnlockBits(data); }
                using (var ms = new MemoryStream())
                {
                    bmp.Save(ms, ImageFormat.Png);
                    return ms.ToArray();
                }
            }
        }

        /// Replaces the texture's size and pixels with the decoded image; false if it can't be read.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            try
            {
                using (var ms = new MemoryStream(data))
                using (var img = new Bitmap(ms))
                using (var bmp = img.Clone(new System.Drawing.Rectangle(0, 0, img.Width, img.Height), PixelFormat.Format32bppArgb))
                {
                    int w = bmp.Width, h = bmp.Height;
                    var bits = bmp.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    try
                    {
                        tex.Resize(w, h);
                        var row = new byte[w * 4];
                        for (int y = 0; y < h; y++)
                        {
                            Marshal.Copy(bits.Scan0 + y * bits.Stride, row, 0, row.Length);
                            int dst = (h - 1 - y) * w;
                            for (int x = 0; x < w; x++)
                                tex.pixels[dst + x] = new Color32(row[x * 4 + 2], row[x * 4 + 1], row[x * 4], row[x * 4 + 3]);
                        }
                    }
                    finally { bmp.UnlockBits(bits); }
                }
                return true;
            }
            catch (ArgumentException) { return false; }
            catch (ExternalException) { return false; }
        }
    }

    public class AudioClip : Object
    {
        float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }

        /// <summary>
        /// The name, frequency and stream arguments are ignored in this stub; in Unity the clip
        /// takes the given name and frequency.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                samples = lengthSamples,
                channels = channels,
                data = new float[lengthSamples * channels],
            };
        }

        /// Copies the samples in from offsetSamples on; what does not fit is dropped.
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples >= samples) return false;
            int start = offsetSamples * channels;
            Array.Copy(data, 0, this.data, start, Math.Min(data.Length, this.data.Length - start));
            return true;
        }

        /// Copies the kept samples out from offsetSamples on.
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples >= samples) return false;
            int start = offsetSamples * channels;
            Array.Copy(this.data, start, data, 0, Math.Min(data.Length, this.data.Length - start));
            return true;
        }
    }

    public class TextAsset : Object
    {
        internal TextAsset(string text) { this.text = text; }

        public string text { get; }
    }

    public static class Resources
    {
        /// A TextAsset from Resources/&lt;path&gt;.txt beside the running exe; null if missing.
        public static T Load<T>(string path) where T : Object
        {
            // Only TextAsset loads here, read from a loose .txt file; Unity loads any asset type
            // built into the Resources folders.
            if (typeof(T) != typeof(TextAsset)) return null;
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", path + ".txt");
            if (!File.Exists(file)) return null;
            return new TextAsset(File.ReadAllText(file)) as T;
        }
    }

    public class Font : Object
    {
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
        {
            // Ignores the font names and size and returns an empty font, unlike Unity, which
            // builds a font from the named OS fonts.
            return new Font();
        }
    }
}
