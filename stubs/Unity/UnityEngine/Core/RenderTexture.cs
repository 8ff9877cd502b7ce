// Stand-in for the Unity engine API (UnityEngine.RenderTexture, Graphics, Sprite); not Unity's code.
// A RenderTexture is a CPU color buffer; Graphics.Blit copies (bilinear resample) into it; Camera.Render clears it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> s_Temporary = new List<RenderTexture>();
        internal Color[] m_Pixels;
        bool m_Created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_Width = width; m_Height = height; this.depth = depth; this.format = format;
            sRGB = readWrite == RenderTextureReadWrite.sRGB;
        }
        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.width, textureToCopy.height, textureToCopy.depth, textureToCopy.format) { }
        public RenderTexture(RenderTextureDescriptor desc) : this(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat) { }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Resizing drops the pixel buffer, so the contents are lost; Unity instead refuses to
        /// resize a render texture that is already created and logs an error.
        /// </summary>
        public override int width { get => m_Width; set { m_Width = value; m_Pixels = null; } }
        public override int height { get => m_Height; set { m_Height = value; m_Pixels = null; } }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool sRGB { get; }
        public bool enableRandomWrite { get; set; }
        public int antiAliasing { get; set; } = 1;
        public RenderTextureDescriptor descriptor => new RenderTextureDescriptor(m_Width, m_Height, format, depth);

        internal Color[] Pixels
        {
            get
            {
                int n = Math.Max(0, m_Width * m_Height);
                if (m_Pixels == null || m_Pixels.Length != n) m_Pixels = new Color[n];
                return m_Pixels;
            }
        }

        internal Color GetPixelInternal(int x, int y) => Pixels[y * m_Width + x];
        internal override Color[] ReadAllPixels() => (Color[])Pixels.Clone();

        internal void Fill(Color c)
        {
            var p = Pixels;
            for (int i = 0; i < p.Length; i++) p[i] = c;
        }

        public bool Create() { m_Created = true; _ = Pixels; return true; }
        public bool IsCreated() => m_Created;
        public void Release() { m_Created = false; m_Pixels = null; }

        public static RenderTexture GetTemporary(int width, int height) => GetTemporary(width, height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default, RenderTextureReadWrite.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => GetTemporary(width, height, depthBuffer, format, readWrite, 1);
        /// <summary>
        /// Each call makes a new texture, and the list only records it; Unity instead pools
        /// temporaries and may hand back a released one with matching settings.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            var rt = new RenderTexture(width, height, depthBuffer, format, readWrite) { antiAliasing = antiAliasing };
            rt.Create();
            lock (s_Temporary) s_Temporary.Add(rt);
            return rt;
        }
        /// <summary>
        /// The descriptor's sRGB and enableRandomWrite are not passed on, unlike Unity, which
        /// applies them to the texture it returns.
        /// </summary>
        public static RenderTexture GetTemporary(RenderTextureDescriptor desc) => GetTemporary(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat);

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null) return;
            lock (s_Temporary) s_Temporary.Remove(temp);
            temp.Release();
        }
    }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height) : this(width, height, RenderTextureFormat.Default, 0) { }
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat) : this(width, height, colorFormat, 0) { }
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
        {
            this.width = width; this.height = height; this.colorFormat = colorFormat; this.depthBufferBits = depthBufferBits;
            sRGB = false; enableRandomWrite = false;
        }
        public int width { get; set; }
        public int height { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public int depthBufferBits { get; set; }
        public bool sRGB { get; set; }
        public bool enableRandomWrite { get; set; }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, Vector2.one, Vector2.zero);
        /// <summary>
        /// The material and pass are ignored and a plain copy is made, where Unity draws the source
        /// through the material's shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest);
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) => Blit(source, dest);
        /// <summary>
        /// These two overloads have empty bodies, where Unity draws the source through the material
        /// into the current render target.
        /// </summary>
        public static void Blit(Texture source, Material mat) { }
        public static void Blit(Texture source, Material mat, int pass) { }

        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            // A null dest does nothing here, whereas Unity then blits to the screen.
            if (dest == null || source == null) return;
            int sw = source.width, sh = source.height;
            var src = source.ReadAllPixels();
            var dst = dest.Pixels;
            int dw = dest.width, dh = dest.height;
            if (sw <= 0 || sh <= 0 || src.Length < sw * sh) return;
            for (int y = 0; y < dh; y++)
                for (int x = 0; x < dw; x++)
                {
                    float u = ((x + 0.5f) / dw) * scale.x + offset.x;
                    float v = ((y + 0.5f) / dh) * scale.y + offset.y;
                    dst[y * dw + x] = Sample(src, sw, sh, u, v);
                }
        }

        static Color Sample(Color[] src, int w, int h, float u, float v)
        {
            float fx = Mathf.Clamp(u * w - 0.5f, 0f, w - 1), fy = Mathf.Clamp(v * h - 0.5f, 0f, h - 1);
            int x0 = (int)fx, y0 = (int)fy;
            int x1 = Math.Min(x0 + 1, w - 1), y1 = Math.Min(y0 + 1, h - 1);
            float tx = fx - x0, ty = fy - y0;
            var a = Color.LerpUnclamped(src[y0 * w + x0], src[y0 * w + x1], tx);
            var b = Color.LerpUnclamped(src[y1 * w + x0], src[y1 * w + x1], tx);
            return Color.LerpUnclamped(a, b, ty);
        }

        public static bool ConvertTexture(Texture src, Texture dst)
        {
            if (dst is RenderTexture rt) { Blit(src, rt); return true; }
            if (dst is Texture2D t2)
            {
                var tmp = new RenderTexture(t2.width, t2.height, 0);
                Blit(src, tmp);
                t2.SetPixels(tmp.Pixels);
                return true;
            }
            return false;
        }
    }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public sealed class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public bool packed => false;
        public Bounds bounds => new Bounds(new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f),
                                           new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f));
        /// <summary>
        /// Always four corner UVs taken from rect, whatever meshType was given; Unity gives one UV
        /// per vertex of the generated sprite mesh, which for Tight can be more than four.
        /// </summary>
        public Vector2[] uv
        {
            get
            {
                float w = texture != null && texture.width > 0 ? texture.width : 1f, h = texture != null && texture.height > 0 ? texture.height : 1f;
                return new[] { new Vector2(rect.xMin / w, rect.yMax / h), new Vector2(rect.xMax / w, rect.yMax / h), new Vector2(rect.xMin / w, rect.yMin / h), new Vector2(rect.xMax / w, rect.yMin / h) };
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, border, false);
        /// <summary>
        /// extrude, meshType and generateFallbackPhysicsShape are ignored here, where Unity uses
        /// them to build the sprite's mesh and physics shape.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape)
        {
            if (texture == null) return null;
            if (rect.xMin < 0 || rect.yMin < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
                throw new ArgumentException("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                border = border,
                name = texture.name
            };
        }
    }
}
