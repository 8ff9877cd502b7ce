using System;
using System.Collections.Generic;
using System.Reflection;
using Bradaza;
using BradazaImplementationFramework;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;
using static Bradaza.Tests.Purchases.StoreApp;
using DesktopState = BradazaImplementationFramework.BradazaImplementationDesktopUIControl.AppState;

namespace Bradaza.Tests.Desktop
{
    // Issue 18, job 39: the older desktop controller (BradazaImplementationDesktopUIControl) on the
    // started program (core, servers), its 151 fields filled as its scene would hold them. Its code
    // goes splash -> login -> content install: the splash button opens the login panel, a wrong
    // password is refused with the error panel, the right one stores the e-mail and moves on to
    // ContentInstall. There it stays: nothing in the tree starts its sync (OnDataStoreUpdated and
    // OnWebContentFetchProgress have no raiser), so My Avatars / New Avatar / edit are not reached.
    [Collection("Unity engine")]
    public class DesktopFlowTests
    {
        readonly ITestOutputHelper output;

        public DesktopFlowTests(ITestOutputHelper output) { this.output = output; }

        /// <summary>Gives every unset public object field of c an object of its type (lists and arrays empty).</summary>
        static T FillAll<T>(T c) where T : Component
        {
            foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                var t = f.FieldType;
                if (f.GetValue(c) is UnityEngine.Object o && o != null) continue;
                if (t.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(t.GetElementType())) { f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0)); continue; }
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) { f.SetValue(c, Activator.CreateInstance(t)); continue; }
                if (t != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract)) continue;
                var go = new GameObject(c.name + "." + f.Name, typeof(RectTransform));
                f.SetValue(c, t == typeof(GameObject) ? go : typeof(Transform).IsAssignableFrom(t) ? go.transform : (object)go.AddComponent(t));
            }
            return c;
        }

        [Fact]
        public void Desktop_SplashLogin_RefusesAWrongPassword_ThenGoesToContentInstall()
        {
            Engine.LogToConsole = false;
            var scene = AppScene.Load(null, line => output.WriteLine(line));
            try
            {
                Assert.True(scene.RunUntil(() => scene.InEditScreen, 3000), "program not started: " + string.Join(", ", scene.StateChanges));
                var email = "desk-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@users.example";
                Auth.AuthError? made = null;
                BradazaAppManager.CreateAccount(email, "desk", "right-pass", e => made = e);
                Assert.True(scene.RunUntil(() => made != null, 500));

                // The desktop scene: its orbit camera and the controller (at quality 5, as its Awake leaves it, so no reload).
                QualitySettings.SetQualityLevel(5, true);
                var orbit = FillAll(new GameObject("UNO_CameraOrbit").AddComponent<UNO_CameraOrbit>());
                var go = new GameObject("DesktopUIControl");
                go.SetActive(false);
                var desktop = FillAll(go.AddComponent<BradazaImplementationDesktopUIControl>());
                desktop.compileType = MyAvatarsControl.CompileType.Desktop;
                desktop.EditMode_ZoomInButton = desktop.EditMode_ZoomOutButton = null;
                desktop.NewAvatar_ScrollRect.gameObject.AddComponent<ScrollRectControl>();
                desktop.ThreeDCamera.gameObject.AddComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().profile =
                    ScriptableObject.CreateInstance<UnityEngine.PostProcessing.PostProcessingProfile>();
                var states = new List<string>();
                BradazaImplementationDesktopUIControl.AppStateChanged listener = (now, before) => states.Add(before + " -> " + now);
                BradazaImplementationDesktopUIControl.OnAppStateChanged += listener;
                go.SetActive(true);
                scene.RunUntil(() => false, 3);
                Assert.Equal(DesktopState.Splash, desktop.CurrentAppState);

                desktop.SplashScreenPanel.PanelOn();
                Click(desktop.SplashScreenButton);
                Assert.Equal(DesktopState.Login, desktop.CurrentAppState);

                desktop.Login_UsernameInput.text = email;
                desktop.Login_PasswordInput.text = "wrong-pass";
                Click(desktop.Login_SubmitCredentialsButton);
                Assert.True(scene.RunUntil(() => desktop.NetworkDataPanel_DisplayText.text != "", 500), "no answer to the login");
                Assert.Equal(AppLocalizationManager.LocalContainer.Error, desktop.NetworkDataPanel_DisplayText.text);
                Assert.Equal(DesktopState.Login, desktop.CurrentAppState);
                Assert.False(desktop.NoClickPanel.activeSelf);

                desktop.Login_PasswordInput.text = "right-pass";
                Click(desktop.Login_SubmitCredentialsButton);
                Assert.True(scene.RunUntil(() => desktop.CurrentAppState == DesktopState.ContentInstall, 500), "login not accepted");
                Assert.Equal(email, PlayerPrefs.GetString("SavedEmail"));
                Assert.Equal("", desktop.Login_PasswordInput.text);
                scene.RunUntil(() => false, 100);
                Assert.Equal(DesktopState.ContentInstall, desktop.CurrentAppState);
                Assert.Equal(new[] { "Unknown -> Splash", "Splash -> Login", "Login -> ContentInstall" }, states);
                BradazaImplementationDesktopUIControl.OnAppStateChanged -= listener;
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
