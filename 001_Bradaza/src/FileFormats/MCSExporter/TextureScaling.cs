namespace Bradaza.FileFormats.MCSExporter {
    using Bradaza.Asset;
    using UnityEngine;

    /// <summary>
    /// Resizes textures in place for the figure export.
    /// </summary>
    internal static class TextureScaling
    {
        /// <summary>
        /// Resizes tex in place to newWidth x newHeight with bilinear filtering (the resampler of
        /// TextureUtilities); its format is kept and the new pixels are applied.
        /// </summary>
        public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
        {
            Color[] pixels = tex.GetPixels();
            Color[] scaled = TextureUtilities.Resample(pixels, tex.width, tex.height, newWidth, newHeight);
            tex.Reinitialize(newWidth, newHeight);
            tex.SetPixels(scaled);
            tex.Apply();
        }
    }
}
