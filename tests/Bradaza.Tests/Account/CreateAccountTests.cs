/*
 * Creates an account through the create-account screen as a user would, then proves it exists by
 * signing in with it, then proves the duplicate check by creating it again. The steps must run in
 * this order on one scene, because the second attempt relies on the first account still being on
 * the server. After success, okay routes through Login and ContentInstall back to the edit screen.
 * After a refusal, the app stays in the CreateAccount state and shows the form again.
 */
using System;
using Bradaza;
using BradazaImplementationFramework;
using Xunit;
using Xunit.Abstractions;
using static Bradaza.Tests.Account.SignInScene;

namespace Bradaza.Tests.Account
{
    // Create an account. The login view's create-account button -> CreateAccount state ->
    // DesktopCreateAccountView (the ICreateAccount view) -> AppStateControl -> BradazaAppManager.CreateAccount
    // -> Auth.RegisterRemote -> bradaza_net_register_remote -> AccountCreationComplete.
    [Collection("Unity engine")]
    public class CreateAccountTests
    {
        readonly ITestOutputHelper output;
        public CreateAccountTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void CreateAccount_MakesAnAccountThatSignsIn_AndAnEmailInUseIsRefused()
        {
            var scene = Start(output);
            try
            {
                var login = Find<DesktopLoginView>();
                var view = Find<DesktopCreateAccountView>();
                var texts = AppLocalizationManager.LocalContainer;
                var email = "nora-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@users.example";

                Click(login.CreateAccountButton);
                Assert.Equal(AppStateControl.AppState.CreateAccount, scene.StateControl.CurrentAppState);
                Assert.True(scene.RunUntil(() => view.CreateAccountPanel.on, 100));

                view.Email.text = email;
                view.Username.text = "nora";
                view.Password.text = "nora-pass";
                Click(view.CreateAccountButton);
                // The result panel opens only after the server replies, so this wait has a longer
                // bound than the waits for the form panel.
                Assert.True(scene.RunUntil(() => view.SuccessFailPanel.on, 500), "no result shown");
                Assert.Equal(texts.Success, view.SuccessFailPanel_DisplayText.text);

                // The account is on the server: it signs in with its password.
                Auth.AuthError? signIn = null;
                // Signs in directly through the app manager, outside the views, so the check reads
                // the server's answer and not any screen text.
                BradazaAppManager.Login(email, "nora-pass", e => signIn = e);
                Assert.True(scene.RunUntil(() => signIn != null, 500));
                Assert.Equal(Auth.AuthError.Success, signIn);

                // Okay closes the screen: Login, then the content is installed again and the edit screen returns.
                int changes = scene.StateChanges.Count;
                Click(view.SuccessFailPanel_OkayButton);
                Assert.True(BackInEditScreen(scene, changes), "not back on the edit screen: " + string.Join(", ", scene.StateChanges));
                // The entry at index changes is the first transition the okay click caused; the
                // entries after it are the ContentInstall round trip.
                Assert.Equal("CreateAccount -> Login", scene.StateChanges[changes]);

                // The same e-mail again is refused with its reason; okay shows the form again.
                Click(login.CreateAccountButton);
                Assert.True(scene.RunUntil(() => view.CreateAccountPanel.on, 100));
                // Upper case means this step also asserts that the in-use check ignores letter
                // case.
                view.Email.text = email.ToUpperInvariant();
                view.Username.text = "nora2";
                view.Password.text = "other-pass";
                Click(view.CreateAccountButton);
                Assert.True(scene.RunUntil(() => view.SuccessFailPanel.on, 500), "no refusal shown");
                Assert.Equal(texts.Error, view.SuccessFailPanel_DisplayText.text);
                // The generic Error heading goes in the display text, while the specific reason
                // goes in the sub-text.
                Assert.Equal(texts.EmailAddressAlreadyInUse, view.SubTextErrorMessage.text);
                Click(view.SuccessFailPanel_OkayButton);
                // After a refusal, okay returns to the form without leaving the CreateAccount
                // state, unlike the success path.
                Assert.True(scene.RunUntil(() => view.CreateAccountPanel.on, 100));
                Assert.Equal(AppStateControl.AppState.CreateAccount, scene.StateControl.CurrentAppState);
            }
            finally { End(scene); }
        }
    }
}
