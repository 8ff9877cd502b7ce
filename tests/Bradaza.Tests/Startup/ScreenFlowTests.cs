using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Bradaza.Tests.Startup
{
    // The screen flow's views as AppStateControl finds and drives them. The splash is
    // FennoRia.SplashScreenManagement, the content install screen is SyncManager's progress bar, the
    // panels are UNOui_Panel; the Login state hands over to ContentInstall after the Login change
    // has finished. Only the engine stand-in runs here (no core, no server).
    [Collection("Unity engine")]
    public class ScreenFlowTests : System.IDisposable
    {
        /// <summary>
        /// Every object made by the tests, in creation order.
        /// </summary>
        readonly List<GameObject> created = new List<GameObject>();

        GameObject Make(string name, params System.Type[] components)
        {
            var go = new GameObject(name, components);
            created.Add(go);
            return go;
        }

        public void Dispose()
        {
            // Skips entries that already compare equal to null, such as objects destroyed during
            // the test.
            foreach (var go in created)
                if (go != null) Object.DestroyImmediate(go);
        }

        // Records the panel calls; only Login runs the real step (clear the cache, move on).
        class RecordingStateControl : AppStateControl
        {
            /// <summary>
            /// Entries in the order the base class calls the two hooks.
            /// </summary>
            public readonly List<string> Calls = new List<string>();

            /// <summary>
            /// The base is not called here, so leaving a state runs none of the real step.
            /// </summary>
            protected override void AppStateChangedFrom(AppState appState)
            {
                Calls.Add("from " + appState);
            }

            protected override void AppStateChangedTo(AppState appState)
            {
                Calls.Add("to " + appState);
                // Splash and ContentInstall are only recorded; Login runs the base step, which
                // moves the state on.
                if (appState == AppState.Login)
                    base.AppStateChangedTo(appState);
            }
        }

        [Fact]
        public void Splash_IsDoneOnceAfterItsDelay_AndStaysOffline()
        {
            // Asserting non-null proves that SplashScreenManagement is found through the
            // ISplashScreen interface.
            var splash = Make("Splash").AddComponent<FennoRia.SplashScreenManagement>().GetComponent<ISplashScreen>();
            Assert.NotNull(splash);
            int done = 0;
            splash.SplashDone += (s, e) => done++;
            splash.hasInternet = true;
            splash.ShowPanel();
            // Frame counts are seconds divided by the frame time, rounded down; with a 0.02 s
            // frame time, 1.5 s is 75 frames.
            Engine.RunFrames((int)(1.5f / Engine.FrameTime));
            Assert.Equal(0, done);
            Engine.RunFrames((int)(1f / Engine.FrameTime));
            // The event has fired by 2.5 s in total; the further 3 s proves that it fires only
            // once.
            Assert.Equal(1, done);
            Engine.RunFrames((int)(3f / Engine.FrameTime));
            Assert.Equal(1, done);

            var offline = Make("OfflineSplash").AddComponent<FennoRia.SplashScreenManagement>();
            int offlineDone = 0;
            offline.SplashDone += (s, e) => offlineDone++;
            offline.hasInternet = false;
            offline.ShowPanel();
            // With no internet, nothing fires in 3 s.
            Engine.RunFrames((int)(3f / Engine.FrameTime));
            Assert.Equal(0, offlineDone);
        }

        [Fact]
        public void ContentInstall_ShowsTheSyncBar_AndFollowsProgress()
        {
            var sync = Make("Install").AddComponent<SyncManager>();
            sync.ProgressContainer = Make("Container");
            // The container starts inactive, so the assert after ShowPanel shows that ShowPanel
            // activates it.
            sync.ProgressContainer.SetActive(false);
            sync.ProgressCurrentBar = Make("Bar", typeof(RectTransform)).GetComponent<RectTransform>();
            var install = sync.GetComponent<IContentInstall>();

            install.ShowPanel();
            Assert.True(sync.ProgressContainer.activeSelf);
            install.ContentInstallProgress(0.45f);
            // Progress is written to the bar's x scale; the comparison uses 3 decimal places.
            Assert.Equal(0.45f, sync.ProgressCurrentBar.localScale.x, 3);
            install.ContentInstallProgress(1f);
            Assert.Equal(1f, sync.ProgressCurrentBar.localScale.x, 3);
            install.UnShowPanel();
            Assert.False(sync.ProgressContainer.activeSelf);
        }

        [Fact]
        public void Login_StoresLogin_ThenMovesOnToContentInstall()
        {
            // Inactive, so the real Awake and Start (the core's start-up) don't run.
            var go = Make("AppStateControl");
            go.SetActive(false);
            var control = go.AddComponent<RecordingStateControl>();
            var events = new List<string>();
            // The event passes the new state first; each entry is written as previous>current.
            AppStateControl.AppStateChanged handler = (current, previous) => events.Add(previous + ">" + current);
            AppStateControl.OnAppStateChanged += handler;
            try
            {
                // Each assignment calls the from-hook for the old state, then the to-hook for the
                // new one, and raises the event.
                control.CurrentAppState = AppStateControl.AppState.Splash;
                control.CurrentAppState = AppStateControl.AppState.Login;
                Assert.Equal(AppStateControl.AppState.Login, control.CurrentAppState);

                // Two frames are enough for Login's step to finish and switch to ContentInstall.
                Engine.RunFrames(2);

                Assert.Equal(AppStateControl.AppState.ContentInstall, control.CurrentAppState);
                Assert.Equal(AppStateControl.AppState.Login, control.PreviousAppState);
                // The first transition starts from Unknown, the initial state.
                Assert.Equal(new[] { "Unknown>Splash", "Splash>Login", "Login>ContentInstall" }, events);
                Assert.Equal(new[] { "from Unknown", "to Splash", "from Splash", "to Login", "from Login", "to ContentInstall" }, control.Calls);
            }
            finally
            {
                // The event is static, so the handler would otherwise outlive this test.
                AppStateControl.OnAppStateChanged -= handler;
            }
        }
    }
}
