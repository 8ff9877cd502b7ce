using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bradaza.Asset;
using Bradaza.FileFormats;
using Bradaza.Legacy;
using UnityEngine;
using Xunit;

namespace Bradaza.Tests.Core
{
    // Authoring, then MR export and import: CompoundHammer.Discover finds the rig, mesh and materials of
    // placeholder objects and Pack makes them primitives; these go out through MRExporter.ExportMRFromItem,
    // come back into the store through the MR import request (Loader.ImportMR), and Loader.LoadMesh
    // builds a mesh with the same vertices and submeshes.
    [Collection("Unity engine")]
    public class MRExportImportTests
    {
        [Fact]
        public void ExportedMR_ImportedAndLoaded_GivesTheSameMesh()
        {
            using var core = new CoreFixture();
            var item = TestContent.Compound<ClothItem>("MR Top");
            var hammer = item.gameObject.AddComponent<CompoundHammer>();
            hammer.ci = item;
            hammer.Discover();
            Assert.Equal(1, item.Meshes.Count);
            Assert.Equal(1, item.Rigs.Count);
            Assert.Equal(2, item.Materials.Count);
            List<Primitive> prims = hammer.Pack(hammer);
            var source = item.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh;
            string meshGuid = item.GetComponentInChildren<MeshItem>().BradazaGuid;

            var exporter = new MRExporter();
            exporter.ExportMRFromItem(core.Folder, "MR Top", prims);
            Assert.True(File.Exists(exporter.MRFilePath));
            Object.DestroyImmediate(item.gameObject);

            var import = Loader.ImportMR(exporter.MRFilePath);
            Assert.True(CoreFixture.RunUntilDone(import));
            Assert.True(import.wasSuccess == true);

            var load = Loader.LoadMesh(meshGuid);
            Assert.True(CoreFixture.RunUntilDone(load));
            Assert.True(load.wasSuccess == true);
            var loaded = load.GetResult().meshItem.GetComponent<SkinnedMeshRenderer>().sharedMesh;
            Assert.Equal(source.vertices, loaded.vertices);
            Assert.Equal(source.subMeshCount, loaded.subMeshCount);
            for (int s = 0; s < source.subMeshCount; s++)
                Assert.Equal(source.GetTriangles(s), loaded.GetTriangles(s));

            // A record whose header is long enough that its protobuf bytes are not valid UTF-8 text
            // (a name of 130 characters) keeps its header through export and import.
            var longName = new WelsaDex.Primitives.PrimitiveMaterialVariation { Id = System.Guid.NewGuid().ToString(), Name = new string('n', 130) };
            exporter.ExportMRFromItem(core.Folder, "Long", new List<Primitive> { new PrimitiveMaterialVariationContainer(longName) });
            Assert.True(CoreFixture.RunUntilDone(import = Loader.ImportMR(exporter.MRFilePath)) && import.wasSuccess == true);
            var variation = Loader.LoadMaterialVariation(longName.Id);
            Assert.True(CoreFixture.RunUntilDone(variation));
            Assert.True(variation.wasSuccess == true);
        }
    }
}
