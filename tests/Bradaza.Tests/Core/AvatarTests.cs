/*
 * Each test opens its own CoreFixture with the placeholder content and disposes it through using
 * at the end, so no loaded store or avatar carries over into the next test. Loading follows one
 * pattern throughout. A Loader call returns a job, and CoreFixture.RunUntilDone drives it until it
 * ends. Then wasSuccess is checked, and only after that is GetResult read. Item jobs take the
 * loaded avatar, its figure, rig or mesh as their anchor, so the avatar job must finish before
 * they are started.
 */
using System.Linq;
using Bradaza.Asset;
using WelsaDex.Primitives;
using Xunit;
using Content = Host.PlaceholderContent;

namespace Bradaza.Tests.Core
{
    // On the placeholder catalogue imported into the store: the Loader builds an
    // avatar and each kind of item from the store, two avatars share a pooled body mesh, and the
    // loaded avatar serializes to a PrimitiveAvatarSchematic that loads back into an avatar with
    // the same items.
    [Collection("Unity engine")]
    public class AvatarTests
    {
        /// <summary>
        /// Loads the avatar first, then starts nine item jobs against it and checks each result's
        /// guid against the catalogue entry that was requested.
        /// </summary>
        [Fact]
        public void Loader_LoadsTheAvatarAndEachItemKindFromTheStore()
        {
            using var core = new CoreFixture(withContent: true);
            var avatarJob = Loader.LoadAvatar(Content.MaleAvatars[1]);
            Assert.True(CoreFixture.RunUntilDone(avatarJob));
            Assert.True(avatarJob.wasSuccess == true);
            var avatar = avatarJob.GetResult();
            var figure = avatar.BodyManager.BaseFigure;
            Assert.Equal(Content.MaleFigure, figure.BradazaGuid);

            var cloth = Loader.LoadCloth(new ClothLoadJob.ClothLoadOptions { guid = Content.Clothing, avatarItem = avatar });
            var hair = Loader.LoadHair(new HairLoadJob.HairLoadOptions { guid = Content.Hair, avatarItem = avatar });
            var eyes = Loader.LoadEyes(new EyeLoadJob.EyeLoadOptions { guid = Content.Eyes, figureItem = figure });
            // The morph takes the avatar's GameObject and the rig from BodyManager, while cloth,
            // hair, pose and collection take the avatar item itself.
            var morph = Loader.LoadMorphable(new MorphableLoadJob.MorphableLoadOptions { guid = Content.Morph, gameObject = avatar.gameObject, rigItem = avatar.BodyManager.GetRigItem() });
            // The decal goes onto the figure's first mesh, index 0, so the figure must hold at
            // least one mesh.
            var decal = Loader.LoadDecal(new DecalLoadJob.DecalLoadOptions { guid = Content.Decal, meshItem = figure.Meshes.GetItemAtIndex<MeshItem>(0) });
            var pose = Loader.LoadPose(new PoseLoadJob.PoseLoadOptions { guid = Content.MalePose, avatarItem = avatar });
            // Rig and mesh load by guid alone, with no anchor on the avatar.
            var rig = Loader.LoadRig(Content.MaleRig);
            var mesh = Loader.LoadMesh(Content.MaleMesh);
            var collection = Loader.LoadCollection(new CollectionLoadJob.CollectionLoadOptions { guid = Content.Collection, avatarItem = avatar });
            var jobs = new Job[] { cloth, hair, eyes, morph, decal, pose, rig, mesh, collection };
            // All nine jobs run together before any result is checked; each job's name labels the
            // assertion that fails.
            Assert.True(CoreFixture.RunUntilDone(jobs));
            foreach (var job in jobs)
                Assert.True(job.wasSuccess == true, job.name);
            Assert.Equal(Content.Clothing, cloth.GetResult().clothItem.BradazaGuid);
            Assert.Equal(Content.Hair, hair.GetResult().hairItem.BradazaGuid);
            Assert.Equal(Content.Eyes, eyes.GetResult().eyeItem.BradazaGuid);
            Assert.Equal(Content.Morph, morph.GetResult().morphableItem.BradazaGuid);
            Assert.NotNull(decal.GetResult().decalItem);
            // Contains accepts the requested pose among any PoseItem components on the result's
            // GameObject, and the next line requires poseItem to be that pose.
            Assert.Contains(pose.GetResult().gameObject.GetComponents<PoseItem>(), p => p.BradazaGuid == Content.MalePose);
            Assert.Equal(Content.MalePose, pose.GetResult().poseItem.BradazaGuid);
            Assert.Equal(Content.MaleRig, rig.GetResult().rigItem.BradazaGuid);
            Assert.Equal(Content.MaleMesh, mesh.GetResult().meshItem.BradazaGuid);
        }

        // Two avatars on the same body mesh share the pooled mesh; each holds a reference to it,
        // so the first one's destroy leaves the second its mesh (its height is measured on it).
        [Fact]
        public void SharedBodyMesh_OutlivesTheFirstAvatarsDestroy()
        {
            using var core = new CoreFixture(withContent: true);
            var first = Loader.LoadAvatar(Content.MaleAvatars[1]);
            Assert.True(CoreFixture.RunUntilDone(first));
            var second = Loader.LoadAvatar(Content.MaleAvatars[1]);
            Assert.True(CoreFixture.RunUntilDone(second));
            // The mesh item is taken from the second avatar, which stays alive through the first
            // one's destroy.
            var body = second.GetResult().BodyManager.BaseFigure.BodyMeshItem;
            // Same compares references, so both renderers must point at one Mesh object.
            Assert.Same(first.GetResult().BodyManager.BaseFigure.BodyMeshItem.SMR.sharedMesh, body.SMR.sharedMesh);

            UnityEngine.Object.Destroy(first.GetResult().gameObject);
            // Destroy takes effect at the end of a frame, so five frames run before the mesh is
            // checked.
            UnityEngine.StandIn.Engine.RunUntil(() => false, 5);
            Assert.True(body.SMR.sharedMesh != null, "the shared mesh was destroyed with the first avatar");
            // A positive bounds height shows that the mesh still has vertex data, not only a
            // reference that is not null.
            Assert.True(body.GetCurrentBounds(body.SMR).size.y > 0);
        }

        /// <summary>
        /// Saves an avatar wearing one cloth, then loads a second avatar from the saved schematic
        /// alone.
        /// </summary>
        [Fact]
        public void LoadedAvatar_SerializesToASchematic_ThatLoadsBack()
        {
            using var core = new CoreFixture(withContent: true);
            var avatarJob = Loader.LoadAvatar(Content.MaleAvatars[1]);
            Assert.True(CoreFixture.RunUntilDone(avatarJob));
            var avatar = avatarJob.GetResult();
            var cloth = Loader.LoadCloth(new ClothLoadJob.ClothLoadOptions { guid = Content.Clothing, avatarItem = avatar });
            Assert.True(CoreFixture.RunUntilDone(cloth));

            // The serialized result is cast to PrimitiveAvatarSchematicContainer; the values of
            // AvatarAssets hold the asset guids that are checked here.
            var schematic = ((PrimitiveAvatarSchematicContainer)avatar.SerializationManager.SerializeAvatarToPrimitive()).AvatarSchematicData;
            Assert.Contains(Content.MaleFigure, schematic.AvatarAssets.Values);
            Assert.Contains(Content.Clothing, schematic.AvatarAssets.Values);

            // The catalogue entry is built by hand from the schematic: asset info derived from it,
            // plus a container carrying it.
            var entry = new CatalogEntry { assetInfo = new AvatarAssetInfo(schematic), avatarContainer = new PrimitiveAvatarSchematicContainer { AvatarSchematicData = schematic } };
            var again = Loader.LoadAvatar(entry);
            Assert.True(CoreFixture.RunUntilDone(again));
            Assert.True(again.wasSuccess == true);
            var copy = again.GetResult();
            Assert.Equal(Content.MaleFigure, copy.BodyManager.BaseFigure.BradazaGuid);
            Assert.Contains(copy.GetComponentsInChildren<ClothItem>(true), c => c.BradazaGuid == Content.Clothing);
        }
    }
}
