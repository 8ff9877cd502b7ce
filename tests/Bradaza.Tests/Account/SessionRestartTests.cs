using System;
using System.IO;
using BradazaImplementationFramework;
using Host;
using UnityEngine.StandIn;
using Xunit;

namespace Bradaza.Tests.Account
{
    // A returning user: the session saved at sign-in is restored at the next start on the same
    // application folder (AppStateControl.Initialize -> Auth.RestoreSession), with the user's avatar
    // slots (web API) and saved avatars (core); a session id no sign-in issued leaves the app signed out.
    [Collection("Unity engine")]
    public class SessionRestartTests
    {
        static AppScene Start(string folder, string savedSession = null)
        {
            Engine.LogToConsole = false;
            var scene = AppScene.Load(folder);
            if (savedSession != null) VRChatOAuthManager.Instance.SaveSessionId(savedSession);
            Assert.True(scene.RunUntil(() => scene.InEditScreen && (!BradazaAppManager.IsLoggedIn || VRChatMenu._instance.initialLoginDone), 3000),
                "edit screen not reached: " + string.Join(", ", scene.StateChanges));
            scene.RunUntil(() => false, 10);
            return scene;
        }

        static void End(AppScene scene)
        {
            scene.Dispose();
            BradazaAppManager.IsLoggedIn = false;
            Engine.LogToConsole = true;
        }

        [Fact]
        public void ForgedSessionStaysSignedOut_AliceIsRestoredWithHerSlotsAndAvatar()
        {
            var folder = Path.Combine(Path.GetTempPath(), "bradaza-restart-" + Guid.NewGuid().ToString("N"));
            try
            {
                // A session id no sign-in issued: the start stays signed out; the VRChat sign-in then works.
                var scene = Start(folder, "session-forged-0000");
                Assert.False(BradazaAppManager.IsLoggedIn);
                Assert.False(VRChatMenu._instance.IsLoggedInToVRChat());
                Commands.Run(scene, "signin alice");
                Assert.True(VRChatMenu._instance.IsLoggedInToVRChat());
                Assert.Equal(8, VRChatMenu._instance.AvatarSlotCount);
                Commands.Run(scene, "save");
                var saved = BradazaAppManager.GetCurrentAvatarItem().BradazaGuid;
                Assert.True(BradazaAppManager.GetUserAvatars().ContainsKey(saved), "avatar not saved");
                End(scene);

                // The next start on the folder restores alice's session: her slots and her saved avatar.
                scene = Start(folder);
                Assert.True(BradazaAppManager.IsLoggedIn);
                Assert.Equal(8, VRChatMenu._instance.AvatarSlotCount);
                Assert.True(BradazaAppManager.GetUserAvatars().ContainsKey(saved), "saved avatar not listed after the restart");
                End(scene);
            }
            finally { try { Directory.Delete(folder, true); } catch (IOException) { } }
        }
    }
}
