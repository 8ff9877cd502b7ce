// Stand-in for the Unity engine API (UnityEngine.TextureFormat, RenderTextureFormat, RenderTextureReadWrite);
// not Unity's code. Values are Unity's. PixelCodec is the stand-in's per-format byte layout.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        YUY2 = 21, RGB9e5Float = 22, BC6H = 24, BC7 = 25, BC4 = 26, BC5 = 27, DXT1Crunched = 28, DXT5Crunched = 29,
        PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34,
        EAC_R = 41, EAC_R_SIGNED = 42, EAC_RG = 43, EAC_RG_SIGNED = 44, ETC2_RGB = 45, ETC2_RGBA1 = 46, ETC2_RGBA8 = 47,
        ASTC_4x4 = 48, ASTC_5x5 = 49, ASTC_6x6 = 50, ASTC_8x8 = 51, ASTC_10x10 = 52, ASTC_12x12 = 53,
        RG16 = 62, R8 = 63, ETC_RGB4Crunched = 64, ETC2_RGBA8Crunched = 65
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7,
        ARGB2101010 = 8, DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15,
        R8 = 16, ARGBInt = 17, RGInt = 18, RInt = 19, BGRA32 = 20, RGB111110Float = 22, RG32 = 23, RGBAUShort = 24,
        RG16 = 25, BGRA10101010_XR = 26, BGR101010_XR = 27, R16 = 28
    }

    public enum RenderTextureReadWrite
    {
        Default = 0, Linear = 1, sRGB = 2
    }

    internal static class PixelCodec
    {
        /// <summary>Bytes per pixel of an uncompressed format; 0 for block-compressed formats.</summary>
        public static int BytesPerPixel(TextureFormat f)
        {
            switch (f)
            {
                case TextureFormat.Alpha8: case TextureFormat.R8: return 1;
                case TextureFormat.ARGB4444: case TextureFormat.RGBA4444: case TextureFormat.RGB565: case TextureFormat.R16: case TextureFormat.RHalf: case TextureFormat.RG16: return 2;
                case TextureFormat.RGB24: return 3;
                case TextureFormat.RGBA32: case TextureFormat.ARGB32: case TextureFormat.BGRA32: case TextureFormat.RFloat: case TextureFormat.RGHalf: case TextureFormat.RGB9e5Float: case TextureFormat.YUY2: return 4;
                case TextureFormat.RGBAHalf: case TextureFormat.RGFloat: return 8;
                case TextureFormat.RGBAFloat: return 16;
                default: return 0;
            }
        }

        public static bool IsCompressed(TextureFormat f) => BytesPerPixel(f) == 0;

        /// <summary>Size in bytes of one mip level.</summary>
        public static int LevelSize(TextureFormat f, int w, int h)
        {
            int bpp = BytesPerPixel(f);
            if (bpp > 0) return w * h * bpp;
            switch (f)
            {
                case TextureFormat.PVRTC_RGB2: case TextureFormat.PVRTC_RGBA2: return Math.Max(w, 16) * Math.Max(h, 8) * 2 / 8;
                case TextureFormat.PVRTC_RGB4: case TextureFormat.PVRTC_RGBA4: return Math.Max(w, 8) * Math.Max(h, 8) * 4 / 8;
                case TextureFormat.DXT1: case TextureFormat.DXT1Crunched: case TextureFormat.BC4: case TextureFormat.ETC_RGB4:
                case TextureFormat.ETC_RGB4Crunched: case TextureFormat.ETC2_RGB: case TextureFormat.ETC2_RGBA1: case TextureFormat.EAC_R: case TextureFormat.EAC_R_SIGNED:
                    return ((w + 3) / 4) * ((h + 3) / 4) * 8;
                default:
                    return ((w + 3) / 4) * ((h + 3) / 4) * 16;
            }
        }

        static byte B(float v) => (byte)Math.Round(Mathf.Clamp01(v) * 255f);

        public static Color Read(TextureFormat f, byte[] d, int pixelIndex)
        {
            int bpp = BytesPerPixel(f);
            int i = pixelIndex * bpp;
            // Block-compressed formats are not decoded here: they, a null array and a pixel index
            // past the end of the data all read as opaque mid grey (0.5, 0.5, 0.5, 1), whereas
            // Unity decodes compressed texture data when pixels are read.
            if (bpp == 0 || d == null || i + bpp > d.Length) return new Color(0.5f, 0.5f, 0.5f, 1f);
            switch (f)
            {
                case TextureFormat.Alpha8: return new Color(1f, 1f, 1f, d[i] / 255f);
                case TextureFormat.R8: return new Color(d[i] / 255f, 0f, 0f, 1f);
                case TextureFormat.R16: return new Color(BitConverter.ToUInt16(d, i) / 65535f, 0f, 0f, 1f);
                case TextureFormat.RG16: return new Color(d[i] / 255f, d[i + 1] / 255f, 0f, 1f);
                case TextureFormat.RGB24: return new Color(d[i] / 255f, d[i + 1] / 255f, d[i + 2] / 255f, 1f);
                case TextureFormat.RGBA32: return new Color(d[i] / 255f, d[i + 1] / 255f, d[i + 2] / 255f, d[i + 3] / 255f);
                case TextureFormat.ARGB32: return new Color(d[i + 1] / 255f, d[i + 2] / 255f, d[i + 3] / 255f, d[i] / 255f);
                case TextureFormat.BGRA32: return new Color(d[i + 2] / 255f, d[i + 1] / 255f, d[i] / 255f, d[i + 3] / 255f);
                case TextureFormat.RGB565:
                {
                    int v = BitConverter.ToUInt16(d, i);
                    return new Color(((v >> 11) & 31) / 31f, ((v >> 5) & 63) / 63f, (v & 31) / 31f, 1f);
                }
                case TextureFormat.ARGB4444:
                {
                    int v = BitConverter.ToUInt16(d, i);
                    return new Color(((v >> 8) & 15) / 15f, ((v >> 4) & 15) / 15f, (v & 15) / 15f, ((v >> 12) & 15) / 15f);
                }
                case TextureFormat.RGBA4444:
                {
                    int v = BitConverter.ToUInt16(d, i);
                    return new Color(((v >> 12) & 15) / 15f, ((v >> 8) & 15) / 15f, ((v >> 4) & 15) / 15f, (v & 15) / 15f);
                }
                case TextureFormat.RHalf: return new Color((float)BitConverter.ToHalf(d, i), 0f, 0f, 1f);
                case TextureFormat.RGHalf: return new Color((float)BitConverter.ToHalf(d, i), (float)BitConverter.ToHalf(d, i + 2), 0f, 1f);
                case TextureFormat.RGBAHalf: return new Color((float)BitConverter.ToHalf(d, i), (float)BitConverter.ToHalf(d, i + 2), (float)BitConverter.ToHalf(d, i + 4), (float)BitConverter.ToHalf(d, i + 6));
                case TextureFormat.RFloat: return new Color(BitConverter.ToSingle(d, i), 0f, 0f, 1f);
                case TextureFormat.RGFloat: return new Color(BitConverter.ToSingle(d, i), BitConverter.ToSingle(d, i + 4), 0f, 1f);
                case TextureFormat.RGBAFloat: return new Color(BitConverter.ToSingle(d, i), BitConverter.ToSingle(d, i + 4), BitConverter.ToSingle(d, i + 8), BitConverter.ToSingle(d, i + 12));
                // YUY2 and RGB9e5Float reach this case and are read as four plain 8-bit RGBA
                // bytes, not decoded as the YUV or shared-exponent data those formats define.
                default: return new Color(d[i] / 255f, d[i + 1] / 255f, d[i + 2] / 255f, d[i + 3] / 255f);
            }
        }

        public static void Write(TextureFormat f, byte[] d, int pixelIndex, Color c)
        {
            int bpp = BytesPerPixel(f);
            int i = pixelIndex * bpp;
            if (bpp == 0 || d == null || i + bpp > d.Length) return;
            switch (f)
            {
                case TextureFormat.Alpha8: d[i] = B(c.a); break;
                case TextureFormat.R8: d[i] = B(c.r); break;
                case TextureFormat.R16: BitConverter.TryWriteBytes(new Span<byte>(d, i, 2), (ushort)Math.Round(Mathf.Clamp01(c.r) * 65535f)); break;
                case TextureFormat.RG16: d[i] = B(c.r); d[i + 1] = B(c.g); break;
                case TextureFormat.RGB24: d[i] = B(c.r); d[i + 1] = B(c.g); d[i + 2] = B(c.b); break;
                case TextureFormat.RGBA32: d[i] = B(c.r); d[i + 1] = B(c.g); d[i + 2] = B(c.b); d[i + 3] = B(c.a); break;
                case TextureFormat.ARGB32: d[i] = B(c.a); d[i + 1] = B(c.r); d[i + 2] = B(c.g); d[i + 3] = B(c.b); break;
                case TextureFormat.BGRA32: d[i] = B(c.b); d[i + 1] = B(c.g); d[i + 2] = B(c.r); d[i + 3] = B(c.a); break;
                case TextureFormat.RGB565:
                {
                    int v = ((int)Math.Round(Mathf.Clamp01(c.r) * 31f) << 11) | ((int)Math.Round(Mathf.Clamp01(c.g) * 63f) << 5) | (int)Math.Round(Mathf.Clamp01(c.b) * 31f);
                    BitConverter.TryWriteBytes(new Span<byte>(d, i, 2), (ushort)v); break;
                }
                case TextureFormat.ARGB4444:
                {
                    int Q(float x) => (int)Math.Round(Mathf.Clamp01(x) * 15f);
                    BitConverter.TryWriteBytes(new Span<byte>(d, i, 2), (ushort)((Q(c.a) << 12) | (Q(c.r) << 8) | (Q(c.g) << 4) | Q(c.b))); break;
                }
                case TextureFormat.RGBA4444:
                {
                    int Q(float x) => (int)Math.Round(Mathf.Clamp01(x) * 15f);
                    BitConverter.TryWriteBytes(new Span<byte>(d, i, 2), (ushort)((Q(c.r) << 12) | (Q(c.g) << 8) | (Q(c.b) << 4) | Q(c.a))); break;
                }
                case TextureFormat.RHalf: BitConverter.TryWriteBytes(new Span<byte>(d, i, 2), (Half)c.r); break;
                case TextureFormat.RGHalf: BitConverter.TryWriteBytes(new Span<byte>(d, i, 2), (Half)c.r); BitConverter.TryWriteBytes(new Span<byte>(d, i + 2, 2), (Half)c.g); break;
                case TextureFormat.RGBAHalf:
                    for (int k = 0; k < 4; k++) BitConverter.TryWriteBytes(new Span<byte>(d, i + 2 * k, 2), (Half)c[k]);
                    break;
                case TextureFormat.RFloat: BitConverter.TryWriteBytes(new Span<byte>(d, i, 4), c.r); break;
                case TextureFormat.RGFloat: BitConverter.TryWriteBytes(new Span<byte>(d, i, 4), c.r); BitConverter.TryWriteBytes(new Span<byte>(d, i + 4, 4), c.g); break;
                case TextureFormat.RGBAFloat:
                    for (int k = 0; k < 4; k++) BitConverter.TryWriteBytes(new Span<byte>(d, i + 4 * k, 4), c[k]);
                    break;
                // YUY2 and RGB9e5Float are written the same way, as four clamped 8-bit RGBA bytes,
                // not encoded as those formats define.
                default: d[i] = B(c.r); d[i + 1] = B(c.g); d[i + 2] = B(c.b); d[i + 3] = B(c.a); break;
            }
        }
    }
}
