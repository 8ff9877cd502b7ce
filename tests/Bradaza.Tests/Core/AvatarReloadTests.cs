using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Bradaza.FileFormats.MCSExporter;
using UnityEngine.StandIn;
using Xunit;
using Content = Host.PlaceholderContent;

namespace Bradaza.Tests.Core
{
    // Each figure export loads the avatar again (Loader.LoadAvatar), and each load takes the pooled
    // mesh of the first: every export hands the exporter the weights of the record (the placeholder
    // body's vertices 0 and 1 on the hip, none on the root), and a pooled mesh loaded alone is on
    // its renderer.
    [Collection("Unity engine")]
    public class AvatarReloadTests
    {
        [Fact]
        public void AvatarLoadedAgainAndAgain_ExportsTheSameSkinWeights()
        {
            using var core = new CoreFixture(withContent: true);
            var avatarJob = Loader.LoadAvatar(Content.MaleAvatars[1]);
            Assert.True(CoreFixture.RunUntilDone(avatarJob));
            var avatar = avatarJob.GetResult();
            var config = new FigureConfiguarionData { BoneItems = new List<BoneItem>(), BlendshapeItems = new List<BlendshapeItem>(), SettingData = new SettingsData() };
            var rootBone = avatar.BodyManager.BaseFigure.Meshes.GetItemAtIndex<Bradaza.Asset.MeshItem>(0).SMR.rootBone;
            foreach (var bone in rootBone.GetComponentsInChildren<UnityEngine.Transform>())
                config.BoneItems.Add(new BoneItem { name = bone.name, keep = true, ParentName = bone == rootBone ? null : bone.parent.name });
            string configPath = core.TempPath("export-config.json");
            config.SerializeAndSaveToFile(configPath);
            string exporter = Path.GetFullPath(Path.Combine(System.AppContext.BaseDirectory, "../../../../../stubs/exporter/fbx-exporter"));

            var exports = new List<string[]>();
            for (int i = 0; i < 3; i++)
            {
                string fbx = core.TempPath("export" + i) + "/figure.fbx";
                MCSExportControl.RunAllExport(avatar.gameObject, configPath, core.TempPath("export" + i), "figure", exporter);
                Assert.True(Engine.RunUntil(() => File.Exists(fbx + ".json") && File.ReadAllText(fbx + ".json").TrimEnd().EndsWith("]"), 3000));
                exports.Add(JsonDocument.Parse(File.ReadAllText(fbx + ".json")).RootElement.EnumerateArray()
                    .Where(o => o.GetProperty("type").GetString() == "cluster")
                    .Select(o => o.GetProperty("name").GetString() + "=" + string.Join(",", o.GetProperty("weights").EnumerateArray())).ToArray());
            }
            Assert.Equal("root=", exports[0][0]);
            Assert.Equal("hip=0,1,1,1", exports[0][1]);
            Assert.Equal(exports[0], exports[1]);
            Assert.Equal(exports[0], exports[2]);

            var mesh = Loader.LoadMesh(Content.MaleMesh);
            Assert.True(CoreFixture.RunUntilDone(mesh));
            Assert.NotNull(mesh.GetResult().meshItem.SMR.sharedMesh);
        }
    }
}
