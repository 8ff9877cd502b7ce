using System;
using Bradaza.Asset;
using BradazaImplementationFramework;
using Host;
using UnityEngine.StandIn;
using Xunit;
using Xunit.Abstractions;
using DesktopState = BradazaImplementationFramework.BradazaImplementationDesktopUIControl.AppState;

namespace Bradaza.Tests.Desktop
{
    // The older desktop controller (BradazaImplementationDesktopUIControl) in its own scene (the host's
    // --desktop), driven by the host's typed commands: a new account signs up and signs in, the content
    // install (the closet's free items, then morphs and poses) ends on New Avatar with the app's base
    // figures, and picking the female one opens the edit mode with a new avatar on the female figure.
    [Collection("Unity engine")]
    public class DesktopFlowTests
    {
        readonly ITestOutputHelper output;

        public DesktopFlowTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void Desktop_SignUpSignIn_ContentInstall_NewAvatarOnTheFemaleFigure()
        {
            Engine.LogToConsole = false;
            var scene = AppScene.LoadDesktop(null, line => output.WriteLine(line));
            try
            {
                Assert.True(scene.RunUntil(() => scene.Desktop.CurrentAppState == DesktopState.Splash, 1000), "no splash");
                var email = "desk-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@users.example";
                Assert.Equal("Login", DesktopCommands.Do(scene, "splash"));
                Assert.Equal("CreateAccount, result panel: Success", DesktopCommands.Do(scene, $"signup {email} desk right-pass"));
                Assert.Equal("Login", DesktopCommands.Do(scene, "ok"));
                Assert.Equal("NewAvatar, base figures: 1 Male (VRChat), 2 Male, 3 Female (VRChat), 4 Female",
                    DesktopCommands.Do(scene, $"login {email} right-pass"));

                var screen = DesktopCommands.Do(scene, "pick 4");
                var avatar = BradazaAppManager.GetCurrentAvatarItem();
                Assert.Equal($"EditAvatar, avatar \"New Avatar\" {avatar.BradazaGuid} with figure \"Placeholder_F_Figure\"", screen);
                Assert.DoesNotContain(avatar.BradazaGuid, BradazaAppManager.GetAppAvatarGuids());
                Assert.Equal(PlaceholderContent.FemaleFigure, avatar.GetComponentInChildren<FigureItem>().BradazaGuid);
                Assert.Equal(new[] { "Unknown -> Splash", "Splash -> Login", "Login -> CreateAccount", "CreateAccount -> Login",
                    "Login -> ContentInstall", "ContentInstall -> NewAvatar", "NewAvatar -> EditAvatar" }, scene.StateChanges);
            }
            finally
            {
                scene.Dispose();
                BradazaAppManager.IsLoggedIn = false;
                Engine.LogToConsole = true;
            }
        }
    }
}
