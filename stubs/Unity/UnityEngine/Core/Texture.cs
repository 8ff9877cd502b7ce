// Stand-in for the Unity engine API (UnityEngine.Texture, Texture2D); not Unity's code.
// Texture2D keeps real pixels in the byte layout of its TextureFormat (level 0 only; mipmapCount is reported).
// Block-compressed formats hold opaque bytes. Compress() keeps the data uncompressed and the format unchanged.
// Pixel (0,0) is the bottom-left corner, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public virtual TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public virtual int mipmapCount => 1;
        public virtual bool isReadable => true;

        /// <summary>Level-0 pixels as colors (row by row from the bottom); overridden by textures that hold pixels.</summary>
        internal virtual Color[] ReadAllPixels()
        {
            var c = new Color[Math.Max(0, m_Width * m_Height)];
            return c;
        }
    }

    public sealed class Texture2D : Texture
    {
        TextureFormat m_Format;
        bool m_MipChain;
        bool m_Linear;
        internal byte[] m_Data;
        bool m_Readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Init(width, height, textureFormat, mipChain);
            m_Linear = linear;
            if (!PixelCodec.IsCompressed(textureFormat))
            {
                // Unity fills new textures with a grey-ish "uninitialized" color; the stand-in uses opaque white.
                var white = new Color(1f, 1f, 1f, 1f);
                for (int i = 0; i < width * height; i++) PixelCodec.Write(m_Format, m_Data, i, white);
            }
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear)
            : this(width, height, textureFormat, mipCount != 1, linear) { }

        void Init(int width, int height, TextureFormat format, bool mipChain)
        {
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
            m_Format = format;
            m_MipChain = mipChain;
            m_Data = new byte[PixelCodec.LevelSize(format, m_Width, m_Height)];
            m_MipTail = null;
        }

        public TextureFormat format => m_Format;
        public override int mipmapCount
        {
            get
            {
                if (!m_MipChain) return 1;
                int n = 1, s = Math.Max(m_Width, m_Height);
                while (s > 1) { s >>= 1; n++; }
                return n;
            }
        }
        public override bool isReadable => m_Readable;

        internal override Object CloneAsset()
        {
            var copy = (Texture2D)base.CloneAsset();
            copy.m_Data = (byte[])m_Data.Clone();
            copy.m_MipTail = (byte[])m_MipTail?.Clone();
            return copy;
        }

        internal override Color[] ReadAllPixels() => GetPixels();

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x %= m_Width; if (x < 0) x += m_Width;
                y %= m_Height; if (y < 0) y += m_Height;
            }
            else
            {
                x = Mathf.Clamp(x, 0, m_Width - 1);
                y = Mathf.Clamp(y, 0, m_Height - 1);
            }
            return y * m_Width + x;
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            return PixelCodec.Read(m_Format, m_Data, Index(x, y));
        }

        /// <summary>
        /// In this stub the mip level is ignored here and in the other miplevel overloads of
        /// GetPixels and GetPixels32: they always read level 0, while Unity reads the requested
        /// level.
        /// </summary>
        public Color GetPixel(int x, int y, int mipLevel) => GetPixel(x, y);

        public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);
        public Color[] GetPixels(int miplevel) => GetPixels();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height)
                throw new UnityException("Texture rectangle is out of bounds (" + x + " + " + blockWidth + " > " + m_Width + ")");
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    r[j * blockWidth + i] = PixelCodec.Read(m_Format, m_Data, (y + j) * m_Width + x + i);
            return r;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel) => GetPixels(x, y, blockWidth, blockHeight);

        public Color32[] GetPixels32() => GetPixels32(0);

        public Color32[] GetPixels32(int miplevel)
        {
            var c = GetPixels();
            var r = new Color32[c.Length];
            for (int i = 0; i < c.Length; i++) r[i] = c[i];
            return r;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_MipTail = null;
            PixelCodec.Write(m_Format, m_Data, y * m_Width + x, color);
        }

        /// <summary>
        /// In this stub the mip level is ignored here and in the miplevel overloads of SetPixels
        /// and SetPixels32: they always write level 0, while Unity writes the requested level.
        /// </summary>
        public void SetPixel(int x, int y, Color color, int mipLevel) => SetPixel(x, y, color);

        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            m_MipTail = null;
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                {
                    int px = x + i, py = y + j;
                    if (px < 0 || py < 0 || px >= m_Width || py >= m_Height) continue;
                    PixelCodec.Write(m_Format, m_Data, py * m_Width + px, colors[j * blockWidth + i]);
                }
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) => SetPixels(x, y, blockWidth, blockHeight, colors);

        public void SetPixels32(Color32[] colors) => SetPixels32(0, 0, m_Width, m_Height, colors);
        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            var c = new Color[colors.Length];
            for (int i = 0; i < c.Length; i++) c[i] = colors[i];
            SetPixels(x, y, blockWidth, blockHeight, c);
        }

        public void Apply() => Apply(true, false);
        public void Apply(bool updateMipmaps) => Apply(updateMipmaps, false);
        /// <summary>
        /// In this stub Apply only records makeNoLongerReadable, and reads and writes keep working
        /// after it. Unity uploads the pixels to the GPU, rebuilds the mip levels when
        /// updateMipmaps is set, and refuses CPU access to a texture made no longer readable. Lower
        /// levels here come from the box filter in GetRawTextureData instead.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable) m_Readable = false;
        }

        /// <summary>Keeps the data uncompressed (the stand-in has no DXT encoder).</summary>
        public void Compress(bool highQuality) { }

        public bool Resize(int width, int height) => Reinitialize(width, height);
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) => Reinitialize(width, height, format, hasMipMap);
        public bool Reinitialize(int width, int height) => Reinitialize(width, height, m_Format, m_MipChain);
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            Init(width, height, format, hasMipMap);
            return true;
        }

        /// <summary>Level 0 followed, for a texture with a mip chain, by the lower levels (box-filtered from level 0,
        /// or the exact bytes given to LoadRawTextureData when the pixels were not changed since).</summary>
        public byte[] GetRawTextureData()
        {
            int levels = mipmapCount;
            if (levels <= 1) return (byte[])m_Data.Clone();
            int total = 0;
            for (int i = 0; i < levels; i++) total += PixelCodec.LevelSize(m_Format, Math.Max(1, m_Width >> i), Math.Max(1, m_Height >> i));
            var res = new byte[total];
            Buffer.BlockCopy(m_Data, 0, res, 0, m_Data.Length);
            if (m_MipTail != null && m_MipTail.Length == total - m_Data.Length)
            {
                Buffer.BlockCopy(m_MipTail, 0, res, m_Data.Length, m_MipTail.Length);
                return res;
            }
            if (PixelCodec.IsCompressed(m_Format)) return res;
            int offset = m_Data.Length, pw = m_Width, ph = m_Height;
            var prev = GetPixels();
            for (int i = 1; i < levels; i++)
            {
                int w = Math.Max(1, m_Width >> i), h = Math.Max(1, m_Height >> i);
                var cur = new Color[w * h];
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        int x0 = Math.Min(2 * x, pw - 1), x1 = Math.Min(2 * x + 1, pw - 1), y0 = Math.Min(2 * y, ph - 1), y1 = Math.Min(2 * y + 1, ph - 1);
                        cur[y * w + x] = (prev[y0 * pw + x0] + prev[y0 * pw + x1] + prev[y1 * pw + x0] + prev[y1 * pw + x1]) * 0.25f;
                    }
                var level = new byte[PixelCodec.LevelSize(m_Format, w, h)];
                for (int k = 0; k < cur.Length; k++) PixelCodec.Write(m_Format, level, k, cur[k]);
                Buffer.BlockCopy(level, 0, res, offset, level.Length);
                offset += level.Length;
                prev = cur; pw = w; ph = h;
            }
            return res;
        }

        byte[] m_MipTail;

        public void LoadRawTextureData(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (data.Length < m_Data.Length) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            Buffer.BlockCopy(data, 0, m_Data, 0, m_Data.Length);
            m_MipTail = data.Length > m_Data.Length ? new ArraySegment<byte>(data, m_Data.Length, data.Length - m_Data.Length).ToArray() : null;
        }

        /// <summary>A copy of the raw data (Unity returns a view; writes to this copy do not reach the texture).</summary>
        public Unity.Collections.NativeArray<T> GetRawTextureData<T>() where T : struct
        {
            var arr = System.Runtime.InteropServices.MemoryMarshal.Cast<byte, T>(GetRawTextureData()).ToArray();
            return new Unity.Collections.NativeArray<T>(arr, Unity.Collections.Allocator.Persistent);
        }

        public void LoadRawTextureData<T>(Unity.Collections.NativeArray<T> data) where T : struct
        {
            var arr = data.ToArray();
            LoadRawTextureData(System.Runtime.InteropServices.MemoryMarshal.AsBytes(arr.AsSpan()).ToArray());
        }

        public void LoadRawTextureData(IntPtr data, int size)
        {
            int n = Math.Min(size, m_Data.Length);
            System.Runtime.InteropServices.Marshal.Copy(data, m_Data, 0, n);
        }

        /// <summary>CPU copy from RenderTexture.active (or nothing when none is active).</summary>
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var rt = RenderTexture.active;
            if (rt == null) return;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int x = sx + i, y = sy + j;
                    if (x < 0 || y < 0 || x >= rt.width || y >= rt.height) continue;
                    SetPixel(destX + i, destY + j, rt.GetPixelInternal(x, y));
                }
        }

        /// <summary>Shelf packing of the textures into this one; returns their UV rects.</summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding) => PackTextures(textures, padding, 2048, false);
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize) => PackTextures(textures, padding, maximumAtlasSize, false);

        /// <summary>
        /// In this stub the atlas doubles from 1 until the shelf layout fits or maximumAtlasSize is
        /// reached. When the textures still do not fit, this stub does not scale them down as Unity
        /// does; SetPixels drops any pixels past the atlas edge.
        /// </summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize, bool makeNoLongerReadable)
        {
            int n = textures.Length;
            var pos = new (int x, int y)[n];
            int size = 1;
            while (true)
            {
                int x = 0, y = 0, rowH = 0; bool fits = true;
                for (int i = 0; i < n; i++)
                {
                    int w = textures[i] != null ? textures[i].width : 0, h = textures[i] != null ? textures[i].height : 0;
                    if (x + w > size) { x = 0; y += rowH + padding; rowH = 0; }
                    if (w > size || y + h > size) { fits = false; break; }
                    pos[i] = (x, y);
                    x += w + padding; rowH = Math.Max(rowH, h);
                }
                if (fits || size >= maximumAtlasSize) break;
                size *= 2;
            }
            Init(size, size, TextureFormat.ARGB32, m_MipChain);
            var rects = new Rect[n];
            for (int i = 0; i < n; i++)
            {
                var t = textures[i];
                if (t == null) continue;
                SetPixels(pos[i].x, pos[i].y, t.width, t.height, t.GetPixels());
                rects[i] = new Rect((float)pos[i].x / size, (float)pos[i].y / size, (float)t.width / size, (float)t.height / size);
            }
            Apply(false, makeNoLongerReadable);
            return rects;
        }

        internal void ReplaceWith(int width, int height, TextureFormat format, byte[] data)
        {
            m_Width = width; m_Height = height; m_Format = format; m_Data = data; m_MipTail = null;
        }
    }
}
