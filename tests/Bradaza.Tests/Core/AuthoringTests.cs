using System.IO;
using System.Linq;
using Bradaza.Asset;
using Bradaza.Legacy;
using UnityEngine;
using Xunit;

namespace Bradaza.Tests.Core
{
    // Job 47 (authoring): CompoundHammer.Discover finds the rig, mesh and materials of placeholder
    // objects and Serialize writes them as primitives to an .mr file; once imported, Loader.LoadCloth
    // builds the item again from the store.
    [Collection("Unity engine")]
    public class AuthoringTests
    {
        [Fact]
        public void HammerSerializedItem_IsLoadedBackByTheLoader()
        {
            using var core = new CoreFixture();
            var item = TestContent.Compound<ClothItem>("Authored Top");
            var hammer = item.gameObject.AddComponent<CompoundHammer>();
            hammer.Discover();
            Assert.Equal(1, item.Meshes.Count);
            Assert.Equal(1, item.Rigs.Count);
            Assert.Equal(2, item.Materials.Count);
            string path = core.TempPath("authored.mr");
            hammer.Serialize(path);
            Assert.True(File.Exists(path));
            string guid = item.BradazaGuid;
            int vertexCount = item.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.vertexCount;
            Object.DestroyImmediate(item.gameObject);

            var import = Loader.ImportMR(path);
            Assert.True(CoreFixture.RunUntilDone(import));
            var load = Loader.LoadCloth(guid);
            Assert.True(CoreFixture.RunUntilDone(load));
            Assert.True(load.wasSuccess == true);
            var cloth = load.GetResult().clothItem;
            Assert.Equal("Authored Top", cloth.BradazaName);
            var smr = cloth.GetComponentInChildren<SkinnedMeshRenderer>(true);
            Assert.Equal(vertexCount, smr.sharedMesh.vertexCount);
            Assert.Equal(2, smr.sharedMaterials.Length);
        }
    }
}
