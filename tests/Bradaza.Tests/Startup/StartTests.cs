using System.Linq;
using Bradaza.Asset;
using BradazaImplementationFramework;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Xunit.Abstractions;

namespace Bradaza.Tests.Startup
{
    // The start. AppScene builds the app's scene as the host does (placeholder catalogue,
    // web stand-in, remoteAPISettings.json, the scene's objects); the player loop then runs the app's
    // own flow Splash -> Login -> ContentInstall -> EditAvatar, which loads the first app avatar of
    // the placeholder content (the male base avatar) onto the edit screen.
    [Collection("Unity engine")]
    public class StartTests
    {
        readonly ITestOutputHelper output;

        public StartTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void Start_GoesThroughTheFlow_ToTheEditScreen_WithTheBaseAvatarLoaded()
        {
            Engine.LogToConsole = false;
            try
            {
                using var scene = AppScene.Load(null, line => output.WriteLine(line));
                Assert.True(scene.RunUntil(() => scene.InEditScreen, 3000), "edit screen not reached: " + string.Join(", ", scene.StateChanges));
                scene.RunUntil(() => false, 5);

                Assert.Equal(new[] { "Unknown -> Splash", "Splash -> Login", "Login -> ContentInstall", "ContentInstall -> EditAvatar" }, scene.StateChanges);
                Assert.Equal(AppStateControl.AppState.EditAvatar, scene.StateControl.CurrentAppState);
                // The app talks to the web stand-in named in StreamingAssets/remoteAPISettings.json.
                Assert.Equal(scene.Web.BaseUrl, BradazaAppManager.BaseURL);
                Assert.StartsWith("http://127.0.0.1:", BradazaAppManager.BaseURL);

                // The loaded avatar: an AvatarItem in the scene holding the male base figure, its rig and its skinned mesh.
                var avatar = BradazaAppManager.GetCurrentAvatarItem();
                Assert.NotNull(avatar);
                Assert.True(avatar.gameObject.activeInHierarchy);
                var figure = avatar.GetComponentInChildren<FigureItem>(true);
                Assert.NotNull(figure);
                Assert.Equal(PlaceholderContent.MaleFigure, figure.BradazaGuid);
                Assert.Contains(avatar.GetComponentsInChildren<RigItem>(true), r => r.BradazaGuid == PlaceholderContent.MaleRig);
                var mesh = avatar.GetComponentsInChildren<MeshItem>(true).FirstOrDefault(m => m.BradazaGuid == PlaceholderContent.MaleMesh);
                Assert.NotNull(mesh);
                Assert.NotNull(mesh.GetComponent<SkinnedMeshRenderer>().sharedMesh);
                Assert.True(mesh.GetComponent<SkinnedMeshRenderer>().sharedMesh.vertexCount > 0);
                // Blink loads its eyelid morphs onto the body mesh as blend shapes, which it then drives.
                Assert.True(scene.RunUntil(() => PlaceholderContent.MaleFaceMorphs.Take(2).All(id => mesh.GetComponent<SkinnedMeshRenderer>().sharedMesh.GetBlendShapeIndex(id) > -1), 300),
                    "the eyelid morphs are not on the body mesh");
            }
            finally
            {
                Engine.LogToConsole = true;
            }
        }
    }
}
