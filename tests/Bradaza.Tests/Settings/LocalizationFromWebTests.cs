using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BradazaImplementationFramework;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Bradaza.Tests.Settings
{
    // Issue 13: the app reads its web API's address from StreamingAssets/remoteAPISettings.json
    // (AppStateControl.TryGetCustomRemote), fetches the interface texts from the web stand-in with
    // WWW and relabels the texts an AppLocalizationTextRef lists when the language is switched.
    [Collection("Unity engine")]
    public class LocalizationFromWebTests : System.IDisposable
    {
        const string English = "4d12a099-8e03-4099-b424-b8e227ff8804";
        const string German = "6f1c2a57-3b8e-4d0a-9c41-2e7d5b8a9f13";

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
        public void FetchFromWeb_ThenSwitchLanguage_RelabelsAText()
        {
            Directory.CreateDirectory(Application.streamingAssetsPath);
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "remoteAPISettings.json"),
                "{\"url\":\"" + server.BaseUrl + "\",\"appId\":1,\"secret\":\"test-secret\"}");
            Assert.True(AppStateControl.TryGetCustomRemote(out var settings));
            // As AppStateControl applies the settings: the base URL, then the app through the core.
            BradazaAppManager.BaseURL = settings.url;
            var setApp = Auth.SetApp(settings.appId, settings.secret);
            Assert.True(CoreFixture.RunUntilDone(setApp));
            Assert.True(setApp.wasSuccess);

            // A screen's labels as the scene holds them: every listed array present (empty), one label under Save.
            var screen = new GameObject("Screen");
            screen.SetActive(false);
            var textRef = screen.AddComponent<AppLocalizationTextRef>();
            foreach (var f in typeof(AppLocalizationTextRef).GetFields().Where(f => f.FieldType == typeof(Text[])))
                f.SetValue(textRef, new Text[0]);
            var label = new GameObject("SaveLabel").AddComponent<Text>();
            textRef.Save = new[] { label };
            textRef.LanguageSelectionDropdown = new GameObject("Languages").AddComponent<Dropdown>();
            screen.SetActive(true);

            bool? fetched = null;
            AppLocalizationManager.FetchLanguageContainersFromWeb(ok => fetched = ok);
            Engine.SleepPerFrameMs = 5;
            Assert.True(Engine.RunUntil(() => fetched.HasValue, 2000), "no answer from the web stand-in");
            Assert.True(fetched.Value);
            Assert.Equal(new[] { "English", "Deutsch" }, textRef.LanguageSelectionDropdown.options.Select(o => o.text));

            AppLocalizationManager.SwitchLanguage(German);
            Assert.Equal("Speichern", label.text);
            AppLocalizationManager.SwitchLanguage(English);
            Assert.Equal("Save", label.text);
        }

        [Fact]
        public void FetchFromWeb_WithTheServerDown_ReportsFailure_AndLoadsNoLanguage()
        {
            BradazaAppManager.BaseURL = server.BaseUrl;
            Assert.True(CoreFixture.RunUntilDone(Auth.SetApp(1, "test-secret")));
            server.Dispose();
            server = null;

            bool? fetched = null;
            AppLocalizationManager.FetchLanguageContainersFromWeb(ok => fetched = ok);
            Engine.SleepPerFrameMs = 5;
            Assert.True(Engine.RunUntil(() => fetched.HasValue, 2000), "the failed request never finished");
            Assert.False(fetched.Value);
            Assert.Empty(AppLocalizationManager.GetLanguageOptions());
        }
    }
}
