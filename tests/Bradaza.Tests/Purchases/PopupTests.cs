/*
 * Loads the app scene, runs it to the edit screen, then checks the BetaPopup notices and the
 * VersionControl callbacks in one test. Find and Click come from StoreApp through the static
 * import. The test changes state that outlives the scene: console logging, the sign-in flag,
 * Engine.Platform, a PlayerPrefs key and a version file under the data path. The finally blocks
 * reset the flags and the platform. The version listener must be attached before GetVersionInfo is
 * called, and the file and platform must be set before the second call.
 */
using System.IO;
using System.Linq;
using BradazaImplementationFramework;
using CollapsibleUI;
using FennoRia;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;
using static Bradaza.Tests.Purchases.StoreApp;

namespace Bradaza.Tests.Purchases
{
    // The start and premium notices of a scene that holds a BetaPopup, the link
    // opener (logged, not opened) and the version check. VersionControl reads
    // <dataPath>/Resources/testversiondata.json (never its fixed web address): missing, listeners
    // hear "no dialog"; present, its versions and the platform's download link decide.
    [Collection("Unity engine")]
    public class PopupTests
    {
        /// <summary>
        /// Receives every log line of the scene, so a failing run shows the app's own output.
        /// </summary>
        readonly ITestOutputHelper output;

        public PopupTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void Notices_Links_AndVersionCheck()
        {
            // Engine logging goes only to the test output while the scene runs; the outer finally
            // turns console logging back on.
            Engine.LogToConsole = false;
            var scene = AppScene.Load(null, line => output.WriteLine(line));
            try
            {
                var beta = Find<BetaPopup>();
                // Waits at most 3000 frames; on failure the message lists every state change
                // reached so far.
                Assert.True(scene.RunUntil(() => scene.InEditScreen, 3000), "edit screen not reached: " + string.Join(", ", scene.StateChanges));

                // The start notice comes a few frames after the edit screen and holds the camera.
                Assert.True(scene.RunUntil(() => beta.StartPopupPanel.activeSelf, 50));
                // The camera controller stays disabled while the start notice is open and is
                // enabled again by OK.
                Assert.False(beta.cameraController.isEnabled);
                // Its link opens its address (through the scene's URLOpener).
                Click(beta.StartPopupPanel.GetComponentsInChildren<Button>().First(b => b.name == "BetaPopup.Link"));
                Assert.Equal("https://community.avatarmaker.example/invite/avatar-app", Application.LastOpenedURL);
                // Ticking this before OK makes OK store 0 under the key; GetInt's default of 1
                // makes the assert fail if nothing was stored.
                beta.StartupDontShowAgain.isOn = true;
                Click(beta.OkayStartupButton);
                Assert.False(beta.StartPopupPanel.activeSelf);
                Assert.True(beta.cameraController.isEnabled);
                Assert.Equal(0, PlayerPrefs.GetInt("shouldshowstartpopup", 1));

                // Picking a premium item shows the premium notice; OK without the tick keeps it on.
                var panel = beta.SelectionManager;
                // Opening the category alone must not raise the premium notice; only picking a
                // premium item does.
                Assert.True(panel.SetSelectionFromGuid("Tops", false));
                Assert.False(beta.PremiumPopupPanel.activeSelf);
                var card = panel.GetComponentsInChildren<ItemSelection>().First(c => c.name == PlaceholderContent.Clothing);
                // onClick.Invoke runs the card's listeners directly, without the pointer-click
                // path that Click uses.
                card.GetComponent<Button>().onClick.Invoke();
                Assert.True(scene.RunUntil(() => beta.PremiumPopupPanel.activeSelf, 500), "no premium notice");
                Click(beta.OkayPremiumButton);
                Assert.False(beta.PremiumPopupPanel.activeSelf);
                // The tick was left off, so the flag stays true and the notice would show again.
                Assert.True(beta.ShouldShowPremiumPopup);


                (bool dialog, bool blocking, string uri)? heard = null;
                VersionControl.VersionInfoReceived listener = (d, b, u) => heard = (d, b, u);
                VersionControl.OnVersionInfoReceived += listener;
                try
                {
                    // No version file exists yet, so listeners hear no dialog, no blocking and an
                    // empty link.
                    VersionControl.GetVersionInfo();
                    Assert.True(scene.RunUntil(() => heard != null, 200));
                    Assert.Equal((false, false, ""), heard.Value);

                    // CreateDirectory does nothing if the folder already exists.
                    Directory.CreateDirectory(Path.Combine(Application.dataPath, "Resources"));
                    File.WriteAllText(Path.Combine(Application.dataPath, "Resources", "testversiondata.json"),
                        "{\"current_version\":{\"major\":1,\"minor\":2,\"build\":0},\"minimum_version\":{\"major\":1,\"minor\":0,\"build\":1}," +
                        "\"download_uris\":{\"win\":\"https://downloads.example/win\",\"win_vr\":\"https://downloads.example/vr\",\"osx\":\"\",\"ios\":\"\",\"android\":\"\"}}");
                    // The platform chooses which download link is used; WindowsPlayer takes the
                    // "win" entry.
                    Engine.Platform = RuntimePlatform.WindowsPlayer;
                    // Reset so that RunUntil waits for a new callback rather than the earlier one.
                    heard = null;
                    VersionControl.GetVersionInfo();
                    Assert.True(scene.RunUntil(() => heard != null, 200));
                    Assert.Equal((true, true, "https://downloads.example/win"), heard.Value);
                    VersionControl.GoToDownloadURL();
                    Assert.Equal("https://downloads.example/win", Application.LastOpenedURL);
                }
                finally
                {
                    // Removing the static listener keeps later callbacks from writing into this
                    // closure.
                    VersionControl.OnVersionInfoReceived -= listener;
                    Engine.Platform = RuntimePlatform.LinuxPlayer;
                }
            }
            finally
            {
                scene.Dispose();
                // The sign-in flag is static and outlives the disposed scene.
                BradazaAppManager.IsLoggedIn = false;
                Engine.LogToConsole = true;
            }
        }
    }
}
