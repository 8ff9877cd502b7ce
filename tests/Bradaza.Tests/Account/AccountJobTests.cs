using UnityEngine.StandIn;
using Xunit;

namespace Bradaza.Tests.Account
{
    // The account jobs as a caller of the core waits on them: their error or result is set by the
    // time the job's completion handlers run (an empty e-mail or password fails with
    // InvalidEmailOrPassword, a log out succeeds).
    [Collection("Unity engine")]
    public class AccountJobTests
    {
        [Fact]
        public void CompletionHandlers_ReadTheJobsOutcome()
        {
            using var core = new CoreFixture();
            Auth.AuthError? forgot = null, login = null;
            bool? loggedOut = null;
            var forgotJob = Auth.ForgotPasswordForBradazaId("");
            forgotJob.OnJobFinally += _ => forgot = forgotJob.GetError();
            var loginJob = Auth.LoginWithBradazaId("", "");
            loginJob.OnJobFinally += _ => login = loginJob.GetError();
            var logoutJob = Auth.Logout();
            logoutJob.OnJobFinally += _ => loggedOut = logoutJob.GetResult();
            Assert.True(Engine.RunUntil(() => forgot != null && login != null && loggedOut != null, 3000));
            Assert.Equal(Auth.AuthError.InvalidEmailOrPassword, forgot);
            Assert.Equal(Auth.AuthError.InvalidEmailOrPassword, login);
            Assert.True(loggedOut);
        }
    }
}
