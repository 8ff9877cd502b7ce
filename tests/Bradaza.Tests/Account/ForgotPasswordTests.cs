/*
 * Drives the forgot-password screen first with an address no account has, then with one that does.
 * MakeAccount runs first so that a registered e-mail exists. The refusal must come before the
 * success, because only the success leaves the screen for Login and the edit screen.
 */
using BradazaImplementationFramework;
using Xunit;
using Xunit.Abstractions;
using static Bradaza.Tests.Account.SignInScene;

namespace Bradaza.Tests.Account
{
    // Forgot password. The login view's forgot-password button -> ForgotPassword state ->
    // DesktopForgotPasswordView.SendForgotPasswordEmail -> AppStateControl -> BradazaAppManager.ForgotPassword
    // -> Auth.ForgotPasswordForBradazaId -> bradaza_net_forgot_pass -> ForgotPasswordComplete.
    [Collection("Unity engine")]
    public class ForgotPasswordTests
    {
        readonly ITestOutputHelper output;
        public ForgotPasswordTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void ForgotPassword_UnknownEmailIsRefused_KnownEmailSucceeds()
        {
            var scene = Start(output);
            try
            {
                var email = MakeAccount(scene, "otto", "otto-pass");
                var login = Find<DesktopLoginView>();
                var view = Find<DesktopForgotPasswordView>();
                var texts = AppLocalizationManager.LocalContainer;

                Click(login.ForgotPasswordButton);
                Assert.Equal(AppStateControl.AppState.ForgotPassword, scene.StateControl.CurrentAppState);
                Assert.True(scene.RunUntil(() => view.ForgotPasswordPanel.on, 100));

                // An e-mail no account has: refused with its reason; okay shows the form again.
                view.Email.text = "nobody-" + email;
                Click(view.ForgotPasswordButton);
                Assert.True(scene.RunUntil(() => view.SuccessFailPanel.on, 500), "no refusal shown");
                Assert.Equal(texts.Error, view.SuccessFailPanel_DisplayText.text);
                Assert.Equal(texts.EmailNotRegistered, view.SubTextErrorMessage.text);
                Click(view.SuccessFailPanel_OkayButton);
                // After a refusal the leave button is showing again, so the same form takes the
                // second address.
                Assert.True(view.LeaveForgotPasswordButton.gameObject.activeSelf);

                // The account's e-mail: success; okay leaves for Login and the flow returns to the edit screen.
                view.Email.text = email;
                Click(view.ForgotPasswordButton);
                // The wait checks the text rather than the panel, because the earlier refusal used
                // the same panel and only the text tells the two outcomes apart.
                Assert.True(scene.RunUntil(() => view.SuccessFailPanel_DisplayText.text == texts.Success, 500), "no success shown");
                // The click blocker is down again once the result shows.
                Assert.False(view.NoClickPanel.activeSelf);
                int changes = scene.StateChanges.Count;
                Click(view.SuccessFailPanel_OkayButton);
                Assert.True(BackInEditScreen(scene, changes), "not back on the edit screen: " + string.Join(", ", scene.StateChanges));
                // The entry at index changes is the first transition the okay click caused.
                Assert.Equal("ForgotPassword -> Login", scene.StateChanges[changes]);
                // Leaving clears the entered e-mail from the field.
                Assert.Equal("", view.Email.text);
            }
            finally { End(scene); }
        }
    }
}
