using Bradaza.Utils;
using UnityEngine;
using Xunit;

namespace Bradaza.Tests.Core
{
    // Feature detection: the core's start runs FeatureDetection.Init, which reads the GPU's
    // capabilities; the queries answer from them and from the native texture-size preference.
    [Collection("Unity engine")]
    public class FeatureDetectionTests
    {
        [Fact]
        public void Init_AtCoreStart_ReadsTheGpu_AndQueriesUseIt()
        {
            int keep = SystemInfo.maxTextureSize;
            SystemInfo.maxTextureSize = 8192;
            try
            {
                using var core = new CoreFixture();
                Assert.Equal(8192, FeatureDetection.GPUMaxTextureSize());
                Assert.True(FeatureDetection.GPUSupportsDXT5());
                Assert.False(FeatureDetection.GPUSupportsPowerVR());
                Assert.Equal(FeatureDetection.PREFERRED_TEXTURE_FORMAT.DXT5, FeatureDetection.GetPreferredTextureFormat());
                // The preferred size of 2048 is below the GPU's 8192, so it comes from the
                // preference and not from the GPU limit.
                Assert.Equal(2048, FeatureDetection.GetPreferredTextureMaxSize());
                Assert.Equal(1024, FeatureDetection.GetPreferredTextureMaskMaxSize());

                // The override replaces the preferred maximum and also caps the decal size, giving
                // 256 for both.
                FeatureDetection.OverridePreferredTextureMaxSize(256);
                Assert.Equal(256, FeatureDetection.GetPreferredTextureMaxSize());
                Assert.Equal(256, FeatureDetection.GetPreferredTextureDecalMaxSize());
            }
            finally
            {
                // This runs even when an assertion throws, so neither the override nor the 8192
                // limit leaks into other tests.
                FeatureDetection.OverridePreferredTextureMaxSize(0);
                SystemInfo.maxTextureSize = keep;
            }
        }
    }
}
