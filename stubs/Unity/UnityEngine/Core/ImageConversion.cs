// Stand-in for the Unity engine API (UnityEngine.ImageConversion); not Unity's code.
// PNG/JPG decode through StbImageSharp and encode through StbImageWriteSharp (NuGet); rows are flipped because
// image files run top-down and Unity textures bottom-up.
using System;
using System.IO;
using StbRead = StbImageSharp;
using StbWrite = StbImageWriteSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            if (data == null || data.Length == 0) return false;
            StbRead.ImageResult img;
            try
            {
                img = StbRead.ImageResult.FromMemory(data, StbRead.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                // Unity replaces the texture with its 8x8 "?" image on failure
                tex.ReplaceWith(8, 8, TextureFormat.RGBA32, new byte[8 * 8 * 4]);
                return false;
            }
            bool isJpg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
            var format = isJpg ? TextureFormat.RGB24 : TextureFormat.RGBA32;
            if (!isJpg && img.SourceComp == StbRead.ColorComponents.RedGreenBlue) format = TextureFormat.RGB24;
            int w = img.Width, h = img.Height;
            int bpp = PixelCodec.BytesPerPixel(format);
            var dst = new byte[w * h * bpp];
            for (int y = 0; y < h; y++)
            {
                int srcRow = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++)
                {
                    int s = srcRow + x * 4, d = (y * w + x) * bpp;
                    dst[d] = img.Data[s]; dst[d + 1] = img.Data[s + 1]; dst[d + 2] = img.Data[s + 2];
                    if (bpp == 4) dst[d + 3] = img.Data[s + 3];
                }
            }
            tex.ReplaceWith(w, h, format, dst);
            tex.Apply(true, markNonReadable);
            return true;
        }

        static byte[] TopDownRgba(Texture2D tex, out int w, out int h)
        {
            w = tex.width; h = tex.height;
            var px = tex.GetPixels32();
            var buf = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var c = px[y * w + x];
                    int d = ((h - 1 - y) * w + x) * 4;
                    buf[d] = c.r; buf[d + 1] = c.g; buf[d + 2] = c.b; buf[d + 3] = c.a;
                }
            return buf;
        }

        /// <summary>
        /// A four-channel PNG is always written here, while Unity leaves the alpha channel out when
        /// the texture is RGB24.
        /// </summary>
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            var buf = TopDownRgba(tex, out int w, out int h);
            using var ms = new MemoryStream();
            new StbWrite.ImageWriter().WritePng(buf, w, h, StbWrite.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }

        public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToJPG(tex, 75);

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            var buf = TopDownRgba(tex, out int w, out int h);
            using var ms = new MemoryStream();
            new StbWrite.ImageWriter().WriteJpg(buf, w, h, StbWrite.ColorComponents.RedGreenBlueAlpha, ms, Mathf.Clamp(quality, 1, 100));
            return ms.ToArray();
        }
    }
}
