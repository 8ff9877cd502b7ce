using System.Collections.Generic;
using Bradaza.Asset;
using Bradaza.FileFormats;
using UnityEngine;
using Xunit;

namespace Bradaza.Tests.Core
{
    // A texture stored as PNG (rows top down) comes back from TextureManager.GetTexture2D by its guid
    // with the rows in the engine's order (bottom up), as the texture it was made from.
    [Collection("Unity engine")]
    public class TextureRequestTests
    {
        [Fact]
        public void TextureRequestedByGuid_HasTheStoredRowsInTheEnginesOrder()
        {
            using var core = new CoreFixture();
            var source = new Texture2D(5, 3, TextureFormat.RGBA32, false) { name = "Rows" };
            var pixels = new Color32[15];
            for (int i = 0; i < 15; i++) pixels[i] = new Color32((byte)(i * 17), (byte)(i / 5 * 100), 7, 255);
            source.SetPixels32(pixels);
            source.Apply();
            var stored = new PrimitiveTextureContainer();
            stored.ConvertFromTexture2D(source, "rows-texture", asPNG: true, destroyOriginal: false);
            var exporter = new MRExporter();
            exporter.ExportMRFromItem(core.Folder, "Rows", new List<Primitive> { stored });
            var import = Loader.ImportMR(exporter.MRFilePath);
            Assert.True(CoreFixture.RunUntilDone(import));

            var job = TextureManager.GetTexture2D(new TextureRequest { srcGuid = "rows-texture" });
            Assert.True(CoreFixture.RunUntilDone(job));
            Assert.True(job.wasSuccess == true);
            var texture = job.GetResult().texture2D;
            Assert.Equal(5, texture.width);
            Assert.Equal(3, texture.height);
            Assert.Equal(pixels, texture.GetPixels32());
        }
    }
}
