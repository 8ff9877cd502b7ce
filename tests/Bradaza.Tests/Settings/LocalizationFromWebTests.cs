using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BradazaImplementationFramework;
using UnityEngine.StandIn;
using Xunit;

namespace Bradaza.Tests.Settings
{
    // The app fetches its interface texts from its web API with WWW; when the server does not answer,
    // or its reply holds no language, the fetch reports failure and no language is loaded.
    [Collection("Unity engine")]
    public class LocalizationFromWebTests : System.IDisposable
    {
        readonly CoreFixture core;
        WebStub.Server server;
        readonly string savedBaseUrl = BradazaAppManager.BaseURL;

        public LocalizationFromWebTests()
        {
            core = new CoreFixture();
            server = WebStub.Server.Start(0, null);
            // The manager's state is static and only ever appended to: start from it as a fresh process has it.
            var fields = typeof(AppLocalizationManager).GetFields(BindingFlags.NonPublic | BindingFlags.Static);
            ((List<LocalContainer>)fields.Single(f => f.Name == "localContainers").GetValue(null)).Clear();
            fields.Single(f => f.Name == "_localContainer").SetValue(null, null);
        }

        public void Dispose()
        {
            BradazaAppManager.BaseURL = savedBaseUrl;
            server?.Dispose();
            core.Dispose();
        }

        [Fact]
        public void FetchFromWeb_WithTheServerDown_ReportsFailure_AndLoadsNoLanguage()
        {
            BradazaAppManager.BaseURL = server.BaseUrl;
            Assert.True(CoreFixture.RunUntilDone(Auth.SetApp(1, "test-secret")));
            server.Dispose();
            server = null;
            FetchFails_AndLoadsNoLanguage();
        }

        [Fact]
        public void FetchFromWeb_AReplyWithNoLanguage_ReportsFailure_AndLoadsNoLanguage()
        {
            string data = core.TempPath("web-data");
            Directory.CreateDirectory(Path.Combine(data, "apps", "1"));
            File.WriteAllText(Path.Combine(data, "apps", "1", "localization.json"), "{}");
            server.Dispose();
            server = WebStub.Server.Start(0, data);
            BradazaAppManager.BaseURL = server.BaseUrl;
            Assert.True(CoreFixture.RunUntilDone(Auth.SetApp(1, "test-secret")));
            FetchFails_AndLoadsNoLanguage();
        }

        static void FetchFails_AndLoadsNoLanguage()
        {
            bool? fetched = null;
            AppLocalizationManager.FetchLanguageContainersFromWeb(ok => fetched = ok);
            Engine.SleepPerFrameMs = 5;
            Assert.True(Engine.RunUntil(() => fetched.HasValue, 2000), "the fetch never finished");
            Assert.False(fetched.Value);
            Assert.Empty(AppLocalizationManager.GetLanguageOptions());
        }
    }
}
