using System.Collections.Generic;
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
        // search gets the running one): the wrapper's result is set before its success handlers run.
        [Fact]
        public void Wrapper_OfAFinishingJob_HasItsResultInItsSuccessHandlers()
        {
            using var core = new CoreFixture();
            for (int i = 0; i < 100; i++)
            {
                var inner = new Job { name = "search" };
                inner.OnJobSuccess += _ => { };
                MainQueue.Instance.Push(inner);
                inner.CompleteWithSuccess();
                var search = new Catalog.SearchCatalogJob();
                search.WrapAndQueueJob(inner, _ => search.catalogItems = new List<CatalogEntry>(), null);
                bool? hadResult = null;
                search.OnJobSuccess += _ => hadResult = search.GetResult() != null;
                Assert.True(Engine.RunUntil(() => hadResult != null, 300));
                Assert.True(hadResult, "search " + i);
            }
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
