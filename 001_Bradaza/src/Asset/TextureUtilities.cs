using System.Collections.Generic;
using UnityEngine;

namespace Bradaza.Asset
{
    /// <summary>
    /// Texture work for the core: readable copies, scaling, colour-space changes, layer overlays
    /// and render-texture conversions. The pixel work is done on the CPU over Color arrays
    /// (Texture2D.GetPixels/SetPixels, render textures through Graphics.Blit and ReadPixels).
    /// What would need a particular GPU shader (baking a material, a final combiner pass) passes
    /// the texture through unchanged. In Bradaza.Asset because every caller sees that namespace
    /// (TextureManager and TextureRequest do not import Bradaza.Utils).
    /// </summary>
    public static class TextureUtilities
    {
        // ---------------------------------------------------------------- queries

        /// <summary>
        /// True when the CPU can read the texture's pixels.
        /// </summary>
        public static bool IsReadable(Texture2D tex)
        {
            return tex != null && tex.isReadable;
        }

        /// <summary>
        /// True for the block-compressed GPU formats (DXT/BC, PVRTC, ETC/EAC, ASTC).
        /// </summary>
        public static bool IsTextureFormatCompressed(TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.DXT1:
                case TextureFormat.DXT5:
                case TextureFormat.DXT1Crunched:
                case TextureFormat.DXT5Crunched:
                case TextureFormat.BC4:
                case TextureFormat.BC5:
                case TextureFormat.BC6H:
                case TextureFormat.BC7:
                case TextureFormat.PVRTC_RGB2:
                case TextureFormat.PVRTC_RGBA2:
                case TextureFormat.PVRTC_RGB4:
                case TextureFormat.PVRTC_RGBA4:
                case TextureFormat.ETC_RGB4:
                case TextureFormat.ETC_RGB4Crunched:
                case TextureFormat.ETC2_RGB:
                case TextureFormat.ETC2_RGBA1:
                case TextureFormat.ETC2_RGBA8:
                case TextureFormat.ETC2_RGBA8Crunched:
                case TextureFormat.EAC_R:
                case TextureFormat.EAC_R_SIGNED:
                case TextureFormat.EAC_RG:
                case TextureFormat.EAC_RG_SIGNED:
                case TextureFormat.ASTC_4x4:
                case TextureFormat.ASTC_5x5:
                case TextureFormat.ASTC_6x6:
                case TextureFormat.ASTC_8x8:
                case TextureFormat.ASTC_10x10:
                case TextureFormat.ASTC_12x12:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True when the texture's format has an alpha channel; false for a missing texture.
        /// </summary>
        public static bool HasAlpha(Texture2D tex)
        {
            if (tex == null)
                return false;

            return HasAlphaFormat(tex.format);
        }

        /// <summary>
        /// True when the render texture's format has an alpha channel; false for a missing one.
        /// </summary>
        public static bool HasAlpha(RenderTexture tex)
        {
            if (tex == null)
                return false;

            switch (tex.format)
            {
                case RenderTextureFormat.R8:
                case RenderTextureFormat.R16:
                case RenderTextureFormat.RHalf:
                case RenderTextureFormat.RFloat:
                case RenderTextureFormat.RInt:
                case RenderTextureFormat.RG16:
                case RenderTextureFormat.RG32:
                case RenderTextureFormat.RGHalf:
                case RenderTextureFormat.RGFloat:
                case RenderTextureFormat.RGInt:
                case RenderTextureFormat.RGB565:
                case RenderTextureFormat.RGB111110Float:
                case RenderTextureFormat.BGR101010_XR:
                case RenderTextureFormat.Depth:
                case RenderTextureFormat.Shadowmap:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Logs the texture's name, size, format and the colour of its centre pixel.
        /// </summary>
        public static void DebugTexture(Texture2D tex)
        {
            if (tex == null)
            {
                UnityEngine.Debug.Log("DebugTexture: null");
                return;
            }

            string centre = IsReadable(tex) ? tex.GetPixel(tex.width / 2, tex.height / 2).ToString() : "not readable";
            UnityEngine.Debug.Log("DebugTexture: " + tex.name + " " + tex.width + "x" + tex.height + " " + tex.format + " centre: " + centre);
        }

        // ---------------------------------------------------------------- copies and scaling

        /// <summary>
        /// A CPU-readable copy of texture in format (MaterialUtils.GetReadableTexture does the
        /// copy). Unless forceCopy, a texture that is already readable in that format is returned
        /// as it is. With done, the original is destroyed once a copy has been made.
        /// </summary>
        public static Texture2D GetReadableTexture(Texture2D texture, TextureFormat format = TextureFormat.ARGB32, bool mipmap = false, bool linear = false, bool forceCopy = false, bool done = false)
        {
            if (texture == null)
                return null;

            if (!forceCopy && texture.format == format && IsReadable(texture))
                return texture;

            Texture2D copy = MaterialUtils.GetReadableTexture(texture, format, mipmap, linear);
            if (done)
                DestroyTexture(texture);

            return copy;
        }

        /// <summary>
        /// A new width x height texture with the source's pixels scaled bilinearly (also called as
        /// an extension: texture.QuickScale(...)).
        /// </summary>
        public static Texture2D QuickScale(this Texture2D source, int width, int height, TextureFormat format, bool mipmap)
        {
            int sw, sh;
            Color[] pixels = ReadPixels(source, out sw, out sh);
            Texture2D result = new Texture2D(width, height, UncompressedFormat(format), mipmap);
            result.SetPixels(Resample(pixels, sw, sh, width, height));
            result.Apply();
            result.name = source.name;
            return result;
        }

        /// <summary>
        /// Decodes PNG or JPG bytes into a texture (into existing when given), scaled down so its
        /// larger side is at most maxSize when maxSize is positive (keeping the aspect ratio when
        /// keepAspect, else square). compress and makeNoLongerReadable are applied last.
        /// </summary>
        public static Texture2D LoadEfficientImage(byte[] bytes, int maxSize, bool mipmap, bool linear, bool compress, bool makeNoLongerReadable, Texture2D existing, bool keepAspect)
        {
            if (bytes == null || bytes.Length == 0)
                return null;

            Texture2D tex = existing != null ? existing : new Texture2D(2, 2, TextureFormat.RGBA32, mipmap, linear);
            if (!tex.LoadImage(bytes))
                return null;

            if (maxSize > 0 && (tex.width > maxSize || tex.height > maxSize))
            {
                int w = maxSize, h = maxSize;
                if (keepAspect)
                {
                    if (tex.width >= tex.height)
                        h = Mathf.Max(1, Mathf.RoundToInt((float)tex.height * maxSize / tex.width));
                    else
                        w = Mathf.Max(1, Mathf.RoundToInt((float)tex.width * maxSize / tex.height));
                }

                Texture2D scaled = QuickScale(tex, w, h, tex.format, mipmap);
                if (tex != existing)
                    DestroyTexture(tex);
                tex = scaled;
            }

            if (compress)
                tex.Compress(true);
            tex.Apply(mipmap, makeNoLongerReadable);
            return tex;
        }

        // ---------------------------------------------------------------- colour space

        /// <summary>
        /// A copy with every colour channel taken from gamma (sRGB) to linear, marked linear;
        /// alpha is kept.
        /// </summary>
        public static Texture2D GammaToLinear(Texture2D tex, bool destroyOriginal)
        {
            return MapPixels(tex, destroyOriginal, true, c => { Color l = c.linear; l.a = c.a; return l; });
        }

        /// <summary>
        /// A copy with every colour channel taken from linear to gamma (sRGB), not marked linear;
        /// alpha is kept.
        /// </summary>
        public static Texture2D LinearToGamma(Texture2D tex, bool destroyOriginal)
        {
            return MapPixels(tex, destroyOriginal, false, c => { Color g = c.gamma; g.a = c.a; return g; });
        }

        /// <summary>
        /// A copy with the same pixel values whose data is marked linear (sampled without sRGB
        /// conversion).
        /// </summary>
        public static Texture2D MarkAsLinear(Texture2D tex, bool destroyOriginal)
        {
            return MapPixels(tex, destroyOriginal, true, c => c);
        }

        /// <summary>
        /// Unpacks a normal map from the DXT5nm layout (X in alpha, Y in green) into a plain RGB
        /// normal map, rebuilding Z from X and Y; alpha becomes 1.
        /// </summary>
        public static Texture2D DXT5nmTranspose(Texture2D tex, bool destroyOriginal)
        {
            return MapPixels(tex, destroyOriginal, false, c =>
            {
                float x = c.a * 2f - 1f;
                float y = c.g * 2f - 1f;
                float z = Mathf.Sqrt(Mathf.Max(0f, 1f - x * x - y * y));
                return new Color(x * 0.5f + 0.5f, y * 0.5f + 0.5f, z * 0.5f + 0.5f, 1f);
            });
        }

        // ---------------------------------------------------------------- render textures

        /// <summary>
        /// Reads the render texture into a Texture2D in format: into existing when it has the
        /// same size and format, else into a new one. useCopyTexture and fixAspectRatio choose GPU
        /// paths and change nothing here.
        /// </summary>
        public static Texture2D ConvertFromRenderTexture(RenderTexture source, TextureFormat format, bool useCopyTexture, bool fixAspectRatio, bool linear, Texture2D existing)
        {
            if (source == null)
                return existing;

            Texture2D target = existing;
            if (target == null || target.width != source.width || target.height != source.height || target.format != UncompressedFormat(format))
            {
                target = new Texture2D(source.width, source.height, UncompressedFormat(format), false, linear);
                target.name = source.name;
            }

            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = source;
            target.ReadPixels(new Rect(0, 0, source.width, source.height), 0, 0);
            target.Apply();
            RenderTexture.active = previous;
            return target;
        }

        /// <summary>
        /// A new render texture of the same size in format, holding a copy of source.
        /// </summary>
        public static RenderTexture ConvertRenderTextureTo(RenderTexture source, RenderTextureFormat format, bool linear)
        {
            RenderTexture result = new RenderTexture(source.width, source.height, 0, format);
            result.name = source.name;
            Graphics.Blit(source, result);
            return result;
        }

        /// <summary>
        /// The final combiner pass (GPU shader): passes source through into dest, as
        /// ConvertFromRenderTexture in ARGB32.
        /// </summary>
        public static Texture2D BlitTextureWithShader(RenderTexture source, Texture2D dest, Shader shader, bool linear)
        {
            return ConvertFromRenderTexture(source, TextureFormat.ARGB32, false, false, linear, dest);
        }

        /// <summary>
        /// Baking a material is a GPU shader pass: the result is a new width x height render
        /// texture holding the material's main texture (or its colour when it has none).
        /// A non-positive size takes the texture's own size.
        /// </summary>
        public static RenderTexture BlitMaterial(Material material, int width, int height, bool linear)
        {
            int sw, sh;
            Color[] pixels = MaterialPixels(material, out sw, out sh);
            if (width <= 0) width = sw;
            if (height <= 0) height = sh;
            RenderTexture result = PixelsToRenderTexture(Resample(pixels, sw, sh, width, height), width, height, RenderTextureFormat.ARGB32, linear, false);
            result.name = material != null ? material.name + ":baked" : "baked";
            return result;
        }

        /// <summary>
        /// Rendering a material flat is a GPU shader pass: the result is a readable ARGB32 copy of
        /// the material's main texture (or a 1x1 texture of its colour when it has none).
        /// </summary>
        public static Texture2D RenderMaterialToTexture2D(Material material, bool linear = false, Texture2D existing = null, bool mipmap = false)
        {
            int w, h;
            Color[] pixels = MaterialPixels(material, out w, out h);
            Texture2D result = existing;
            if (result == null || result.width != w || result.height != h)
                result = new Texture2D(w, h, TextureFormat.ARGB32, mipmap, linear);
            result.SetPixels(pixels);
            result.Apply();
            result.name = material != null ? material.name : "material";
            return result;
        }

        /// <summary>
        /// Blends normal maps into a temporary render texture (release it with
        /// RenderTexture.ReleaseTemporary). Each layer is first faded towards the flat normal by
        /// its strength, then combined with the result so far by adding the XY slopes and
        /// multiplying Z ("whiteout" blend). The size is that of the largest layer.
        /// </summary>
        public static RenderTexture BlendNormalMapsRenderTextureTemp(List<Texture> textures, List<float> strengths)
        {
            int width = 1, height = 1;
            foreach (Texture t in textures)
            {
                if (t == null) continue;
                width = Mathf.Max(width, t.width);
                height = Mathf.Max(height, t.height);
            }

            var result = new Vector3[width * height];
            for (int p = 0; p < result.Length; p++)
                result[p] = new Vector3(0f, 0f, 1f);

            for (int i = 0; i < textures.Count; i++)
            {
                if (textures[i] == null) continue;
                float strength = i < strengths.Count ? Mathf.Clamp01(strengths[i]) : 1f;
                int sw, sh;
                Color[] layer = Resample(ReadPixels(textures[i], out sw, out sh), sw, sh, width, height);
                for (int p = 0; p < result.Length; p++)
                {
                    float x = (layer[p].r * 2f - 1f) * strength;
                    float y = (layer[p].g * 2f - 1f) * strength;
                    float z = Mathf.Lerp(1f, layer[p].b * 2f - 1f, strength);
                    Vector3 n = result[p];
                    result[p] = new Vector3(n.x + x, n.y + y, n.z * z).normalized;
                }
            }

            var pixels = new Color[result.Length];
            for (int p = 0; p < result.Length; p++)
                pixels[p] = new Color(result[p].x * 0.5f + 0.5f, result[p].y * 0.5f + 0.5f, result[p].z * 0.5f + 0.5f, 1f);

            return PixelsToRenderTexture(pixels, width, height, RenderTextureFormat.ARGB32, true, true);
        }

        /// <summary>
        /// Overlays the layers in order into a new render texture in format. The size is
        /// width x height when given, else resolution square when positive, else the first
        /// layer's size. The canvas starts as clearColor (transparent black when null). Each
        /// layer's strength is its material's _Strength (1 without one). The alpha combiner
        /// (shader name containing "AlphaCombiner") keeps the darkest value of every pixel, so the
        /// masked (black) areas of all masks add up; every other combiner lays each layer over the
        /// result by the layer's alpha times its strength.
        /// </summary>
        public static RenderTexture OverlayArrayOfTexturesGPU(Texture[] textures, string shaderName, bool isSrgb, Color? clearColor, RenderTextureFormat format, Material[] materials, int resolution, bool linear, int width = -1, int height = -1)
        {
            if (width <= 0 || height <= 0)
            {
                width = height = resolution;
                if (resolution <= 0)
                {
                    width = height = 1;
                    foreach (Texture t in textures)
                    {
                        if (t != null) { width = t.width; height = t.height; break; }
                    }
                }
            }

            bool alphaCombiner = shaderName != null && shaderName.Contains("AlphaCombiner");
            Color clear = clearColor.HasValue ? clearColor.Value : (alphaCombiner ? Color.white : Color.clear);
            var result = new Color[width * height];
            for (int p = 0; p < result.Length; p++)
                result[p] = clear;

            for (int i = 0; i < textures.Length; i++)
            {
                if (textures[i] == null) continue;
                float strength = 1f;
                if (materials != null && i < materials.Length && materials[i] != null && materials[i].HasProperty("_Strength"))
                    strength = materials[i].GetFloat("_Strength");

                int sw, sh;
                Color[] layer = Resample(ReadPixels(textures[i], out sw, out sh), sw, sh, width, height);
                for (int p = 0; p < result.Length; p++)
                {
                    if (alphaCombiner)
                    {
                        Color m = Color.Lerp(Color.white, layer[p], strength);
                        Color r = result[p];
                        result[p] = new Color(Mathf.Min(r.r, m.r), Mathf.Min(r.g, m.g), Mathf.Min(r.b, m.b), Mathf.Min(r.a, m.a));
                    }
                    else
                    {
                        float t = Mathf.Clamp01(layer[p].a * strength);
                        Color c = Color.Lerp(result[p], layer[p], t);
                        c.a = t + result[p].a * (1f - t);
                        result[p] = c;
                    }
                }
            }

            RenderTexture rt = PixelsToRenderTexture(result, width, height, format, linear, false);
            rt.name = shaderName;
            return rt;
        }

        // ---------------------------------------------------------------- helpers

        /// <summary>
        /// Bilinear resampling of a width x height pixel array (rows bottom to top, as GetPixels
        /// gives them) to a new size; texel centres are mapped onto texel centres.
        /// </summary>
        internal static Color[] Resample(Color[] src, int sw, int sh, int dw, int dh)
        {
            if (sw == dw && sh == dh)
                return (Color[])src.Clone();

            var dst = new Color[dw * dh];
            for (int y = 0; y < dh; y++)
            {
                float fy = Mathf.Clamp((y + 0.5f) * sh / dh - 0.5f, 0f, sh - 1);
                int y0 = (int)fy;
                int y1 = Mathf.Min(y0 + 1, sh - 1);
                float ty = fy - y0;
                for (int x = 0; x < dw; x++)
                {
                    float fx = Mathf.Clamp((x + 0.5f) * sw / dw - 0.5f, 0f, sw - 1);
                    int x0 = (int)fx;
                    int x1 = Mathf.Min(x0 + 1, sw - 1);
                    float tx = fx - x0;
                    Color bottom = Color.LerpUnclamped(src[y0 * sw + x0], src[y0 * sw + x1], tx);
                    Color top = Color.LerpUnclamped(src[y1 * sw + x0], src[y1 * sw + x1], tx);
                    dst[y * dw + x] = Color.LerpUnclamped(bottom, top, ty);
                }
            }

            return dst;
        }

        /// <summary>
        /// The pixels of a Texture2D (through a readable copy when needed) or of a render
        /// texture (read back through RenderTexture.active).
        /// </summary>
        private static Color[] ReadPixels(Texture tex, out int width, out int height)
        {
            width = tex.width;
            height = tex.height;

            Texture2D tex2D = tex as Texture2D;
            if (tex2D != null)
            {
                if (IsReadable(tex2D))
                    return tex2D.GetPixels();

                Texture2D copy = MaterialUtils.GetReadableTexture(tex2D, TextureFormat.ARGB32, false, false);
                Color[] copied = copy.GetPixels();
                UnityEngine.Object.DestroyImmediate(copy);
                return copied;
            }

            RenderTexture rt = tex as RenderTexture;
            if (rt != null)
            {
                Texture2D read = ConvertFromRenderTexture(rt, TextureFormat.ARGB32, false, false, false, null);
                Color[] pixels = read.GetPixels();
                UnityEngine.Object.DestroyImmediate(read);
                return pixels;
            }

            return new Color[width * height];
        }

        /// <summary>
        /// The material's main texture pixels, or one pixel of its colour (white without one).
        /// </summary>
        private static Color[] MaterialPixels(Material material, out int width, out int height)
        {
            Texture main = null;
            if (material != null && material.HasProperty("_MainTex"))
                main = material.GetTexture("_MainTex");

            if (main != null)
                return ReadPixels(main, out width, out height);

            width = height = 1;
            Color colour = (material != null && material.HasProperty("_Color")) ? material.GetColor("_Color") : Color.white;
            return new[] { colour };
        }

        /// <summary>
        /// A render texture holding the pixels: a temporary one (for ReleaseTemporary) or a new one.
        /// </summary>
        private static RenderTexture PixelsToRenderTexture(Color[] pixels, int width, int height, RenderTextureFormat format, bool linear, bool temporary)
        {
            Texture2D staging = new Texture2D(width, height, TextureFormat.ARGB32, false, linear);
            staging.SetPixels(pixels);
            staging.Apply();

            RenderTexture rt = temporary
                ? RenderTexture.GetTemporary(width, height, 0, format, linear ? RenderTextureReadWrite.Linear : RenderTextureReadWrite.sRGB)
                : new RenderTexture(width, height, 0, format);
            Graphics.Blit(staging, rt);
            UnityEngine.Object.DestroyImmediate(staging);
            return rt;
        }

        /// <summary>
        /// A copy of tex with f applied to every pixel, in an uncompressed format of the same
        /// layout, marked linear or not; the original is destroyed when asked.
        /// </summary>
        private static Texture2D MapPixels(Texture2D tex, bool destroyOriginal, bool linear, System.Func<Color, Color> f)
        {
            if (tex == null)
                return null;

            int w, h;
            Color[] pixels = ReadPixels(tex, out w, out h);
            for (int p = 0; p < pixels.Length; p++)
                pixels[p] = f(pixels[p]);

            Texture2D result = new Texture2D(w, h, UncompressedFormat(tex.format), tex.mipmapCount > 1, linear);
            result.SetPixels(pixels);
            result.Apply();
            result.name = tex.name;

            if (destroyOriginal)
                DestroyTexture(tex);
            return result;
        }

        private static TextureFormat UncompressedFormat(TextureFormat format)
        {
            if (!IsTextureFormatCompressed(format))
                return format;

            return HasAlphaFormat(format) ? TextureFormat.ARGB32 : TextureFormat.RGB24;
        }

        private static bool HasAlphaFormat(TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.RGB24:
                case TextureFormat.RGB565:
                case TextureFormat.R8:
                case TextureFormat.R16:
                case TextureFormat.RG16:
                case TextureFormat.RHalf:
                case TextureFormat.RGHalf:
                case TextureFormat.RFloat:
                case TextureFormat.RGFloat:
                case TextureFormat.RGB9e5Float:
                case TextureFormat.YUY2:
                case TextureFormat.DXT1:
                case TextureFormat.DXT1Crunched:
                case TextureFormat.BC4:
                case TextureFormat.BC5:
                case TextureFormat.BC6H:
                case TextureFormat.PVRTC_RGB2:
                case TextureFormat.PVRTC_RGB4:
                case TextureFormat.ETC_RGB4:
                case TextureFormat.ETC_RGB4Crunched:
                case TextureFormat.ETC2_RGB:
                case TextureFormat.EAC_R:
                case TextureFormat.EAC_R_SIGNED:
                case TextureFormat.EAC_RG:
                case TextureFormat.EAC_RG_SIGNED:
                    return false;
                default:
                    return true;
            }
        }

        private static void DestroyTexture(UnityEngine.Object tex)
        {
            if (Application.isPlaying)
                UnityEngine.Object.Destroy(tex);
            else
                UnityEngine.Object.DestroyImmediate(tex);
        }
    }
}
