using Bradaza;
using BradazaImplementationFramework;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static Bradaza.Tests.Account.SignInScene;

namespace Bradaza.Tests.Account
{
    // Log in with e-mail and password. DesktopLoginView's fields and login button ->
    // ILogin.LoginAttempt -> AppStateControl -> BradazaAppManager.Login -> Auth.LoginWithBradazaId ->
    // LoginJob -> bradaza_net_login -> LoginComplete. (The flow never shows the login panel, so the
    // test fills its fields and presses its button where it is.)
    [Collection("Unity engine")]
    public class LoginTests
    {
        readonly ITestOutputHelper output;
        public LoginTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void Login_WrongPasswordIsRefused_EmptyFieldSendsNothing_RightPasswordSignsIn()
        {
            var scene = Start(output);
            try
            {
                var email = MakeAccount(scene, "lena", "right-pass");
                var view = Find<DesktopLoginView>();
                var texts = AppLocalizationManager.LocalContainer;

                // Wrong password: the refusal panel with the localized reason; the password is cleared.
                view.Username.text = email;
                view.Password.text = "wrong-pass";
                Click(view.LoginButton);
                Assert.True(scene.RunUntil(() => view.SuccessFailPanel.on, 500), "no refusal shown");
                Assert.Equal(texts.Error, view.SuccessFailPanel_DisplayText.text);
                Assert.Equal(texts.InvalidEmailOrPassword, view.SubTextErrorMessage.text);
                Assert.Equal("", view.Password.text);
                Assert.False(BradazaAppManager.IsLoggedIn);
                Assert.Equal(AppStateControl.AppState.EditAvatar, scene.StateControl.CurrentAppState);

                // An empty field: the view sends nothing (no click blocker, no request).
                Click(view.LoginButton);
                scene.RunUntil(() => false, 20);
                Assert.False(view.NoClickPanel.activeSelf);
                Assert.False(BradazaAppManager.IsLoggedIn);

                // The right password: signed in, the e-mail remembered, the content reloaded for the user.
                int changes = scene.StateChanges.Count;
                view.Password.text = "right-pass";
                Click(view.LoginButton);
                Assert.True(BackInEditScreen(scene, changes), "not back on the edit screen: " + string.Join(", ", scene.StateChanges));
                Assert.Equal("EditAvatar -> ContentInstall", scene.StateChanges[changes]);
                Assert.True(BradazaAppManager.IsLoggedIn);
                Assert.Equal("lena", BradazaAppManager.UserHandle);
                Assert.Equal(email, PlayerPrefs.GetString("SavedEmail"));
                Assert.True(BradazaNetManager.Instance().LoggedIn);
                Assert.StartsWith("s=", BradazaNetManager.Instance().CookieString);
                Assert.True(BradazaNetManager.Instance().CookieString.Length > 2);
                Assert.Equal(BradazaNetManager.Instance().CookieString, Auth.GetCookie());
                Assert.True(VRChatMenu._instance.IsLoggedInToVRChat());

                // Signed in, the sign-in screens lead back to the edit screen (forgot password, then leave).
                changes = scene.StateChanges.Count;
                Click(view.ForgotPasswordButton);
                var forgot = Find<DesktopForgotPasswordView>();
                Assert.True(scene.RunUntil(() => forgot.ForgotPasswordPanel.on, 100));
                Click(forgot.LeaveForgotPasswordButton);
                Assert.True(BackInEditScreen(scene, changes), "signed in, not back on the edit screen: " + string.Join(", ", scene.StateChanges));
                Assert.True(BradazaAppManager.IsLoggedIn);
            }
            finally { End(scene); }
        }
    }
}
