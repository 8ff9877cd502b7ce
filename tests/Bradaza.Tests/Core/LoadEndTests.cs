using System.Collections.Generic;
using System.Threading;
using Bradaza.Asset;
using Bradaza.FileFormats;
using UnityEngine;
using UnityEngine.StandIn;
using WelsaDex.Primitives;
using Xunit;
using Content = Host.PlaceholderContent;

namespace Bradaza.Tests.Core
{
    // Loads as a library caller starts them end: a material variation of colours only loads, a
    // record of another kind or one not in the store fails the load, a wrapper of a finishing job
    // has its result when its handlers run, and avatar loads in a row all finish.
    [Collection("Unity engine")]
    public class LoadEndTests
    {
        [Fact]
        public void ColourOnlyVariation_Loads_WrongKindAndMissingRecords_Fail()
        {
            using var core = new CoreFixture(withContent: true);
            Content.DeclareShader();
            var material = new PrimitiveMaterial { Id = System.Guid.NewGuid().ToString(), Name = "Red", NodeName = Content.Shader };
            material.PropertyColors["_Color0"] = new PrimitiveColor { R = 1, A = 1 };
            var variation = new PrimitiveMaterialVariation { Id = System.Guid.NewGuid().ToString(), Name = "Reds" };
            variation.MaterialTargets.Add(new PrimitiveMaterialTarget { MeshId = Content.MaleMesh, SubmeshId = "0", Material = material });
            var exporter = new MRExporter();
            exporter.ExportMRFromItem(core.Folder, "Reds", new List<Primitive> { new PrimitiveMaterialVariationContainer(variation) });
            var import = Loader.ImportMR(exporter.MRFilePath);
            Assert.True(CoreFixture.RunUntilDone(import) && import.wasSuccess == true);

            var colours = Loader.LoadMaterialVariation(variation.Id);
            Assert.True(CoreFixture.RunUntilDone(300, colours));
            Assert.True(colours.wasSuccess == true);
            Assert.Equal(Color.red, colours.GetResult().uMats[0].unityMaterial.GetColor("_Color0"));

            // A target without a material gets none when the variation is linked with a mesh; the
            // next target still gets its own.
            var gaps = new PrimitiveMaterialVariation { Id = System.Guid.NewGuid().ToString(), Name = "Gaps" };
            gaps.MaterialTargets.Add(new PrimitiveMaterialTarget { MeshId = Content.MaleMesh, SubmeshId = "0" });
            gaps.MaterialTargets.Add(new PrimitiveMaterialTarget { MeshId = Content.MaleMesh, SubmeshId = "1", Material = material });
            exporter.ExportMRFromItem(core.Folder, "Gaps", new List<Primitive> { new PrimitiveMaterialVariationContainer(gaps) });
            Assert.True(CoreFixture.RunUntilDone(import = Loader.ImportMR(exporter.MRFilePath)) && import.wasSuccess == true);
            var gapsLoad = Loader.LoadMaterialVariation(gaps.Id);
            var meshLoad = Loader.LoadMesh(Content.MaleMesh);
            Assert.True(CoreFixture.RunUntilDone(300, gapsLoad, meshLoad) && gapsLoad.wasSuccess == true);
            gapsLoad.GetResult().LinkWithMeshItem(meshLoad.GetResult().meshItem);
            var linked = gapsLoad.GetResult().materialVariationItem;
            Assert.False(linked.MaterialVariationMaterials.ContainsKey("0"));
            Assert.Equal(Color.red, linked.MaterialVariationMaterials["1"].GetColor("_Color0"));
            Assert.Equal(1, linked.MaterialVariationTargetMap["1"]);

            string missing = System.Guid.NewGuid().ToString();
            var wrongKind = Loader.LoadCloth(Content.MaleMesh);
            var schematic = Loader.LoadSchematic(Content.MaleMesh);
            var variationOfMesh = Loader.LoadMaterialVariation(Content.MaleMesh);
            var mesh = Loader.LoadMesh(missing);
            var mat = Loader.LoadMaterial(missing);
            var variationMissing = Loader.LoadMaterialVariation(missing);
            var failed = new (Job job, System.Func<Loader.LoadError> error)[] { (schematic, schematic.GetError),
                (variationOfMesh, variationOfMesh.GetError), (mesh, mesh.GetError), (mat, mat.GetError), (variationMissing, variationMissing.GetError) };
            Assert.True(CoreFixture.RunUntilDone(300, wrongKind));
            Assert.NotEqual(true, wrongKind.wasSuccess);
            foreach (var (job, error) in failed)
            {
                Assert.True(CoreFixture.RunUntilDone(300, job), job.name);
                Assert.False(job.wasSuccess, job.name);
                Assert.Equal(Loader.LoadError.Failed, error());
            }
        }

        // A catalog search wraps a search job that may be finishing on another thread (a repeated
        // search gets the running one), as WrapAndQueueJob does: a success handler that fills the
        // wrapper's result, then the wrapper completes after the inner job. Here the inner job's
        // events are held on their thread (in a success handler, then in a post-events handler)
        // while the two are added: the wrapper's result is still set before its success handlers run.
        [Fact]
        public void Wrapper_OfAFinishingJob_HasItsResultInItsSuccessHandlers()
        {
            using var core = new CoreFixture();
            var inSuccess = new ManualResetEventSlim(); var leaveSuccess = new ManualResetEventSlim();
            var inPostEvents = new ManualResetEventSlim(); var leavePostEvents = new ManualResetEventSlim();
            var inner = new Job { name = "search" };
            inner.OnJobSuccess += _ => { inSuccess.Set(); leaveSuccess.Wait(5000); };
            inner.OnPostEventsFired += _ => { inPostEvents.Set(); leavePostEvents.Wait(5000); };
            new Thread(() => inner.CompleteWithSuccess()).Start();
            Assert.True(inSuccess.Wait(5000));

            var search = new Catalog.SearchCatalogJob { functionNoOp = true };
            bool? hadResult = null;
            search.OnJobSuccess += _ => hadResult = search.GetResult() != null;
            inner.OnJobSuccess += _ => search.catalogItems = new List<CatalogEntry>();
            leaveSuccess.Set();
            Assert.True(inPostEvents.Wait(5000));
            search.CompleteAfter(new List<Job> { inner }, false);
            MainQueue.Instance.Push(search);
            Engine.RunUntil(() => hadResult != null, 20);
            leavePostEvents.Set();
            Assert.True(Engine.RunUntil(() => hadResult != null, 300));
            Assert.True(hadResult);
        }

        [Fact]
        public void Avatar_Loaded50TimesInARow_EveryLoadFinishes()
        {
            using var core = new CoreFixture(withContent: true);
            for (int i = 0; i < 50; i++)
            {
                var load = Loader.LoadAvatar(Content.MaleAvatars[i % 2]);
                Assert.True(CoreFixture.RunUntilDone(load), "load " + i);
                Assert.True(load.wasSuccess == true, "load " + i);
                Object.DestroyImmediate(load.GetResult().gameObject);
            }
        }
    }
}
