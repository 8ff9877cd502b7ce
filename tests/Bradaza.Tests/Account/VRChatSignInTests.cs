using System;
using Bradaza;
using BradazaImplementationFramework;
using Xunit;
using Xunit.Abstractions;
using static Bradaza.Tests.Account.SignInScene;

namespace Bradaza.Tests.Account
{
    // VRChat sign-in and log out. VRChatMenu's login button -> LoginVRChat ->
    // VRChatOAuthManager (the web stand-in's OAuth route, then Auth.RestoreSession) -> coin balance,
    // main figures, owned products, avatar lists; SettingsProfile's logout button -> LogoutButtonClicked
    // -> VRChatMenu.LogoutVRChat -> Auth.Logout -> the default avatar is loaded again.
    [Collection("Unity engine")]
    public class VRChatSignInTests
    {
        readonly ITestOutputHelper output;
        public VRChatSignInTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void VRChatSignIn_NoUserIsRefused_SignInThenLogoutReloadsTheDefaultAvatar()
        {
            var scene = Start(output);
            try
            {
                var menu = VRChatMenu._instance;
                var profile = Find<SettingsProfile>();
                var coins = Find<FiatCartStateControl>();
                Assert.False(menu.IsLoggedInToVRChat());
                Assert.True(menu.LoginToSaveBtn.gameObject.activeSelf);

                // Nobody signed in on the OAuth page: refused, the menu asks for a login again.
                VRChatOAuthManager.Instance.SaveUsername(string.Empty);
                Click(menu.LoginToSaveBtn);
                Assert.True(menu.statusPopup.MainPanel.activeSelf, "no \"Logging In...\" popup");
                Assert.True(scene.RunUntil(() => !menu.statusPopup.MainPanel.activeSelf, 500), "sign-in never ended");
                Assert.False(menu.IsLoggedInToVRChat());
                Assert.True(menu.LoginToSaveBtn.gameObject.activeSelf && menu.LoginToSaveBtn.interactable);
                Assert.False(BradazaAppManager.IsLoggedIn);

                // A user signs in on the OAuth page, then presses the login button.
                var user = "vr-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                VRChatOAuthManager.Instance.SaveUsername(user);
                coins.CoinBalance.text = "?";
                Click(menu.LoginToSaveBtn);
                Assert.True(scene.RunUntil(() => menu.IsLoggedInToVRChat() && menu.initialLoginDone && !menu.Loading.activeSelf, 1500), "not signed in");
                Assert.Equal(user, menu.VRChatEmailDisplay.text);
                Assert.True(menu.SendToVRChatBtn.interactable);
                Assert.False(menu.LoginToSaveBtn.gameObject.activeSelf);
                Assert.Equal("0", coins.CoinBalance.text);                   // the new user's balance, from the server
                Assert.Empty(BradazaAppManager.GetUserAvatars());             // and avatar list
                var session = VRChatOAuthManager.Instance.GetSavedSessionId();
                Assert.False(string.IsNullOrEmpty(session));
                Assert.Equal("s=" + session, Auth.GetCookie());               // the core took the OAuth session
                var avatar = BradazaAppManager.GetCurrentAvatarItem();
                var guid = avatar.BradazaGuid;

                // Log out from the settings' profile tab: signed out, the default avatar loaded again.
                Click(profile.Logout);
                Assert.True(scene.RunUntil(() => profile.username.text == "Not Logged In", 1500), "not logged out");
                Assert.True(scene.RunUntil(() => BradazaAppManager.GetCurrentAvatarItem() != null && BradazaAppManager.GetCurrentAvatarItem() != avatar
                                                  && !CollapsibleUI.FigureCheck._instance.NoClickPanel.activeSelf, 1500), "default avatar not reloaded");
                Assert.False(menu.IsLoggedInToVRChat());
                Assert.False(BradazaAppManager.IsLoggedIn);
                Assert.True(menu.LoginToSaveBtn.gameObject.activeSelf);
                Assert.Equal("", VRChatOAuthManager.Instance.GetSavedSessionId());
                Assert.Equal("s=", Auth.GetCookie());
                Assert.NotEqual(guid, BradazaAppManager.GetCurrentAvatarItem().BradazaGuid);
                Assert.Equal(Host.PlaceholderContent.MaleFigure, BradazaAppManager.GetCurrentAvatarItem().GetComponentInChildren<Bradaza.Asset.FigureItem>(true).BradazaGuid);
            }
            finally { End(scene); }
        }
    }
}
