using Bradaza.Asset;
using Bradaza.Core;
using UnityEngine;
using Xunit;
using Content = Host.PlaceholderContent;

namespace Bradaza.Tests.Core
{
    // Job 49 (decimation): DecimateAvatar.Apply puts a Decimation on each mesh of a loaded avatar and
    // applies it: the native library makes the decimated mesh under a new id, which replaces the
    // figure's mesh; Decimation.Revert brings the original mesh and id back.
    [Collection("Unity engine")]
    public class DecimationTests
    {
        [Fact]
        public void DecimateAvatar_ReplacesTheFigureMesh_AndRevertRestoresIt()
        {
            using var core = new CoreFixture(withContent: true);
            var avatarJob = Loader.LoadAvatar(Content.MaleAvatars[1]);
            Assert.True(CoreFixture.RunUntilDone(avatarJob));
            var avatar = avatarJob.GetResult();
            var meshItem = avatar.BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem>(0);
            var original = meshItem.SMR.sharedMesh;

            var job = DecimateAvatar.Apply(avatar, null, load: false, maxCost: 0.5f);
            Assert.True(CoreFixture.RunUntilDone(job));
            Assert.True(job.wasSuccess == true);
            var decimation = meshItem.GetComponent<Decimation>();
            Assert.Equal(Content.MaleMesh, decimation.OriginalGUID);
            Assert.StartsWith(Content.MaleMesh + "_", meshItem.BradazaGuid);
            Assert.NotSame(original, meshItem.SMR.sharedMesh);
            Assert.Equal(original.vertexCount, meshItem.SMR.sharedMesh.vertexCount);

            decimation.Revert();
            Assert.Equal(Content.MaleMesh, meshItem.BradazaGuid);
            Assert.Same(original, meshItem.SMR.sharedMesh);
        }
    }
}
