using Bradaza.Asset;
using Bradaza.Messages.Images;
using Google.Protobuf;
using UnityEngine;
using Xunit;

namespace Bradaza.Tests.Core
{
    // Image processing and the texture pipeline: Images.Process decodes a PNG in the native
    // library into a primitive texture and an engine texture; TextureManager.GetTexture2D turns the
    // primitive texture into a Texture2D again (sent to the GPU on the manager's tick).
    [Collection("Unity engine")]
    public class ImageTests
    {
        [Fact]
        public void PngIsDecoded_AndThePrimitiveTextureLoadsAsATexture2D()
        {
            using var core = new CoreFixture();
            var source = new Texture2D(4, 2, TextureFormat.RGBA32, false);
            var pixels = new Color[8];
            for (int i = 0; i < 8; i++) pixels[i] = new Color(i / 8f, 1 - i / 8f, i % 2, 1);
            source.SetPixels(pixels);
            source.Apply();
            // PNG rows run top down, a Texture2D's bottom up: FlipY gives the engine's order.
            var request = new ImageProcessRequest { OutputType = ImageProcessOutputType.Engine, FlipY = true };
            request.Datas.Add(ByteString.CopyFrom(source.EncodeToPNG()));

            var process = Images.Process(request);
            Assert.True(CoreFixture.RunUntilDone(process));
            Assert.True(process.wasSuccess == true, process.GetError());
            var pt = process.GetResult().primitiveTextures[0];
            var decoded = process.GetResult().textures[0];
            Assert.Equal(4, decoded.width);
            Assert.Equal(2, decoded.height);
            AssertPixels(source, decoded);

            var textureJob = TextureManager.GetTexture2D(pt);
            Assert.True(CoreFixture.RunUntilDone(textureJob));
            Assert.True(textureJob.wasSuccess == true);
            AssertPixels(source, textureJob.GetResult().texture2D);
        }

        static void AssertPixels(Texture2D expected, Texture2D actual)
        {
            Color32[] e = expected.GetPixels32(), a = actual.GetPixels32();
            Assert.Equal(e.Length, a.Length);
            for (int i = 0; i < e.Length; i++)
                Assert.Equal(e[i], a[i]);
        }
    }
}
