using Bradaza.Asset;
using Bradaza.Core;
using UnityEngine;
using Xunit;
using Content = Host.PlaceholderContent;

namespace Bradaza.Tests.Core
{
    // DecimateAvatar.Apply puts a Decimation on each mesh of a loaded avatar and applies it: the
    // native library reduces the mesh by the options' cost under a new id, which replaces the
    // figure's mesh with every channel per vertex; Decimation.Revert brings the original mesh and
    // id back.
    [Collection("Unity engine")]
    public class DecimationTests
    {
        [Fact]
        public void DecimateAvatar_ReducesTheFigureMesh_MoreForAHigherCost_AndRevertRestoresIt()
        {
            using var core = new CoreFixture(withContent: true);
            var avatarJob = Loader.LoadAvatar(Content.MaleAvatars[1]);
            Assert.True(CoreFixture.RunUntilDone(avatarJob));
            var avatar = avatarJob.GetResult();
            var meshItem = avatar.BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem>(0);
            var original = meshItem.SMR.sharedMesh;

            var reduced = new Mesh[2];
            float[] costs = { 0.15f, 0.5f };
            for (int i = 0; i < 2; i++)
            {
                var job = DecimateAvatar.Apply(avatar, null, load: false, maxCost: costs[i]);
                Assert.True(CoreFixture.RunUntilDone(job));
                Assert.True(job.wasSuccess == true);
                reduced[i] = meshItem.SMR.sharedMesh;
                Assert.StartsWith(Content.MaleMesh + "_", meshItem.BradazaGuid);
                Assert.Equal(reduced[i].vertexCount, reduced[i].uv.Length);
                Assert.Equal(reduced[i].vertexCount, reduced[i].boneWeights.Length);
            }
            Assert.InRange(reduced[0].triangles.Length, 1, original.triangles.Length - 1);
            Assert.InRange(reduced[1].triangles.Length, 1, reduced[0].triangles.Length - 1);
            Assert.True(reduced[1].vertexCount < reduced[0].vertexCount);

            var decimation = meshItem.GetComponent<Decimation>();
            Assert.Equal(Content.MaleMesh, decimation.OriginalGUID);
            decimation.Revert();
            Assert.Equal(Content.MaleMesh, meshItem.BradazaGuid);
            Assert.Same(original, meshItem.SMR.sharedMesh);
        }
    }
}
