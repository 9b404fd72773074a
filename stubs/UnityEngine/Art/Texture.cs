// Stand-in for Unity's UnityEngine.Texture, Texture2D, Texture3D, RenderTexture, TextureWrapMode, FilterMode and ImageConversion: sizes and pixels held; images are not decoded, only their size is read.
using System;

namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat = 0
    }

    public enum FilterMode
    {
        Point = 0
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        internal Color[] pixels;

        internal Texture2D() : this(2, 2)
        {
        }

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        internal void Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            pixels = new Color[Math.Max(0, newWidth) * Math.Max(0, newHeight)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            // Writes outside the texture are dropped here, while Unity clamps or repeats them
            // according to wrapMode.
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        public void Apply()
        {
        }
    }

    public class Texture3D : Texture
    {
    }

    public class RenderTexture : Texture
    {
        public void Release()
        {
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null)
            {
                return false;
            }
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                // The pixels are reset to default colours at the new size instead of being filled
                // from the image.
                tex.Resize(ReadBigEndian(data, 16), ReadBigEndian(data, 20));
                return true;
            }
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    byte marker = data[i + 1];
                    int length = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        tex.Resize((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]);
                        return true;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }

        private static int ReadBigEndian(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }
    }
}
