using Bradaza.Asset;
using Bradaza.Core;
using Xunit;

namespace Bradaza.Tests.Core
{
    // Decimation.Apply on a mesh the store does not hold: the native library makes no mesh, and the
    // job ends unsuccessful with the original mesh left in place.
    [Collection("Unity engine")]
    public class DecimationFailureTests
    {
        [Fact]
        public void DecimatingAMeshNotInTheStore_EndsUnsuccessful()
        {
            using var core = new CoreFixture();
            var item = TestContent.Compound<ClothItem>("Unstored Top");
            var meshItem = item.GetComponentInChildren<MeshItem>();
            var original = meshItem.SMR.sharedMesh;
            var job = meshItem.gameObject.AddComponent<Decimation>().Apply(false, false);
            Assert.True(CoreFixture.RunUntilDone(job));
            Assert.True(job.wasSuccess == false);
            Assert.Same(original, meshItem.SMR.sharedMesh);
        }
    }
}
