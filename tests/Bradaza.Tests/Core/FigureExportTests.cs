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
    // Figure export: MCSExportControl.RunAllExport copies a loaded avatar, bakes its
    // textures and body mask into the output folder, and ExportFigure hands the figure's JSON to the
    // exporter program its setting points at (here the stand-in stubs/exporter/fbx-exporter, which
    // records what it was handed) and reports the export complete. Each export loads the avatar again
    // (Loader.LoadAvatar), taking the pooled mesh of the first: every export hands the exporter the
    // weights of the record (the placeholder body's vertices 0 and 1 on the hip, none on the root),
    // and a pooled mesh loaded alone is on its renderer. Rebinding to the export definition keeps
    // another renderer's own bone list.
    [Collection("Unity engine")]
    public class FigureExportTests
    {
        [Fact]
        public void RunAllExport_HandsTheFigureToTheExporter_WithTheSameSkinWeightsEachTime()
        {
            using var core = new CoreFixture(withContent: true);
            var avatarJob = Loader.LoadAvatar(Content.MaleAvatars[1]);
            Assert.True(CoreFixture.RunUntilDone(avatarJob));
            var avatar = avatarJob.GetResult();

            var config = new FigureConfiguarionData { BoneItems = new List<BoneItem>(), BlendshapeItems = new List<BlendshapeItem>(), SettingData = new SettingsData() };
            // The export definition names every node under the figure's root bone, with its parent.
            var rootBone = avatar.BodyManager.BaseFigure.Meshes.GetItemAtIndex<Bradaza.Asset.MeshItem>(0).SMR.rootBone;
            foreach (var bone in rootBone.GetComponentsInChildren<UnityEngine.Transform>())
                config.BoneItems.Add(new BoneItem { name = bone.name, keep = true, ParentName = bone == rootBone ? null : bone.parent.name });
            string configPath = core.TempPath("export-config.json");
            config.SerializeAndSaveToFile(configPath);
            string exporter = Path.GetFullPath(Path.Combine(System.AppContext.BaseDirectory, "../../../../../stubs/exporter/fbx-exporter"));
            var clusters = new List<string[]>();
            for (int i = 0; i < 3; i++)
            {
                string outDir = core.TempPath("export" + i);
                string done = null;
                ExportFigure.ExportComplete onDone = (textures, parent) => done = textures;
                ExportFigure.OnExportComplete += onDone;
                try
                {
                    MCSExportControl.RunAllExport(avatar.gameObject, configPath, outDir, "figure", exporter);
                    Assert.True(Engine.RunUntil(() => done != null, 3000));
                }
                finally
                {
                    ExportFigure.OnExportComplete -= onDone;
                }

                Assert.Equal(outDir + "/figure.fbm", done);
                Assert.NotEmpty(Directory.GetFiles(done, "*.png"));
                Assert.True(File.Exists(Path.Combine(outDir, "figure-alpha_body_mask.png")));
                string fbx = outDir + "/figure.fbx";
                Assert.True(Engine.RunUntil(() => File.Exists(fbx + ".json") && File.ReadAllText(fbx + ".json").TrimEnd().EndsWith("]"), 3000));
                Assert.Equal(fbx, File.ReadAllLines(Path.Combine(outDir, "exporter-calls.txt"))[0]);
                clusters.Add(JsonDocument.Parse(File.ReadAllText(fbx + ".json")).RootElement.EnumerateArray()
                    .Where(o => o.GetProperty("type").GetString() == "cluster")
                    .Select(o => o.GetProperty("name").GetString() + "=" + string.Join(",", o.GetProperty("weights").EnumerateArray())).ToArray());
            }
            Assert.Equal("root=", clusters[0][0]);
            Assert.Equal("hip=0,1,1,1", clusters[0][1]);
            Assert.Equal(clusters[0], clusters[1]);
            Assert.Equal(clusters[0], clusters[2]);

            // Rebinding the figure to the export definition keeps another renderer's own bone list
            // (the hip alone, as a garment or an eye may have), with one bind pose for it.
            var hip = rootBone.Find("hip");
            var patch = new UnityEngine.GameObject("Patch").AddComponent<UnityEngine.SkinnedMeshRenderer>();
            patch.sharedMesh = new UnityEngine.Mesh { vertices = new UnityEngine.Vector3[3], boneWeights = new UnityEngine.BoneWeight[3] };
            patch.bones = new[] { hip };
            var body = avatar.BodyManager.BaseFigure.Meshes.GetItemAtIndex<Bradaza.Asset.MeshItem>(0).SMR;
            ExportFigure.ChangeAvatarPerDefinition(body, config, new List<UnityEngine.SkinnedMeshRenderer> { body, patch });
            Assert.Equal(new[] { hip }, patch.bones);
            Assert.Equal(new[] { hip.worldToLocalMatrix * patch.transform.localToWorldMatrix }, patch.sharedMesh.bindposes);

            var mesh = Loader.LoadMesh(Content.MaleMesh);
            Assert.True(CoreFixture.RunUntilDone(mesh));
            Assert.NotNull(mesh.GetResult().meshItem.SMR.sharedMesh);
        }
    }
}
