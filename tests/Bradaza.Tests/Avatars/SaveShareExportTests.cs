using System;
using System.IO;
using System.Linq;
using BradazaImplementationFramework;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Bradaza.Tests.Avatars.SignedInApp;

namespace Bradaza.Tests.Avatars
{
    // Screenshot, send to VRChat (which saves), load and reset, from the started app (the
    // host's scene with the placeholder content, a returning VRChat user) through the app's own
    // buttons and handlers.
    [Collection("Unity engine")]
    public class SaveShareExportTests : IClassFixture<SignedInApp>
    {
        readonly SignedInApp app;

        public SaveShareExportTests(SignedInApp app) { this.app = app; }

        static Texture2D Png(string path)
        {
            Assert.True(File.Exists(path), "no file " + path);
            var image = new Texture2D(2, 2);
            Assert.True(image.LoadImage(File.ReadAllBytes(path)), path + " is no PNG");
            return image;
        }

        static void Press(params KeyCode[] keys)
        {
            foreach (var k in keys) Input.SimulateKeyDown(k);
        }

        static void Release(params KeyCode[] keys)
        {
            foreach (var k in keys) Input.SimulateKeyUp(k);
        }

        // Ctrl+P (CameraController.Capture) writes capture-<date>.png of the screen size scaled to
        // 4096 wide, once; C (TransparencyCaptureToFile) capture.png; R (takeScreen) myUnityScreenShot.png.
        [Fact]
        public void Screenshot_Keys_WritePngs()
        {
            var folder = Application.persistentDataPath;
            foreach (var old in Directory.GetFiles(folder, "capture-*.png")) File.Delete(old);
            File.Delete("capture.png");
            File.Delete("myUnityScreenShot.png");

            Press(KeyCode.LeftControl, KeyCode.P);
            Assert.True(app.RunUntil(() => Directory.GetFiles(folder, "capture-*.png").Length == 1, 50), "Ctrl+P wrote nothing");
            Release(KeyCode.LeftControl, KeyCode.P);
            app.Frames(3);
            var shot = Png(Directory.GetFiles(folder, "capture-*.png").Single());     // written once, not retried
            Assert.Equal((4096, 4096 * Screen.height / Screen.width), (shot.width, shot.height));

            Press(KeyCode.C, KeyCode.R);
            app.Frames(2);
            Release(KeyCode.C, KeyCode.R);
            Assert.Equal((Screen.width, Screen.height), (Png("capture.png").width, Png("capture.png").height));
            Assert.True(Png("myUnityScreenShot.png").width > 0);
            File.Delete("capture.png");
            File.Delete("myUnityScreenShot.png");
        }

        // Send to VRChat saves the avatar (the server lists it) and uploads it: the stand-in receives
        // the saved avatar's guid, the status polling runs to the end and the popup reports success.
        [Fact]
        public void SendToVRChat_UploadReachesTheServer_PopupShowsSuccess()
        {
            var guid = app.SendToVRChat();
            Assert.Equal(guid, app.Scene.Web.GetUploads(app.Session).Last());
            Assert.Equal("Success!", VRChatMenu._instance.SubmitStatusMainText.text);
            Assert.True(app.RunUntil(() => !VRChatAppNetwork._instance.IsAvatarBeingProcessed(guid), 500), "status never finished");
            Assert.True(VRChatMenu._instance.SendToVRChatBtn.interactable);
            Assert.False(VRChatMenu.isInCaptureMode);
            Assert.True(app.UserAvatarsOnServer().ContainsKey(guid));
            app.Forget(guid);
        }

        // A saved avatar's slot in the settings' profile tab loads it back, equal to what was saved
        // (its items, and the height the slider had when it was sent).
        [Fact]
        public void LoadSaved_FromItsSlot_ComesBackEqual()
        {
            if (!app.Wears(PlaceholderContent.Decal)) app.Toggle(PlaceholderContent.Decal);
            var height = Find<HeightTextUpdate>();
            height.InputSlider.value = 1.7f;
            var guid = app.SendToVRChat();
            var items = app.Items();
            app.Toggle(PlaceholderContent.Decal);
            Assert.False(app.Wears(PlaceholderContent.Decal));
            var before = app.Avatar;

            var side = Find<SettingsSide>();
            Click(side.SettingsButton);
            var slot = Find<SettingsProfile>().AvatarSlotParent.GetComponentsInChildren<UnityEngine.UI.Button>().First(b => b.name == guid);
            Click(slot);
            Assert.True(app.RunUntil(() => app.Avatar != null && app.Avatar != before && !Find<SettingsProfile>().LoadingObject.activeSelf), "saved avatar not loaded");
            // The items as loaded: CloseMouth, which starts on the next frame, later sets its
            // closed-mouth morph for a few frames and takes it off again.
            Assert.Equal(guid, app.Avatar.BradazaGuid);
            Assert.Equal(items, app.Items());
            app.Frames(5);
            Assert.Equal(1.7f, app.Avatar.BodyManager.Height, 3);
            Assert.Equal(1.7f, height.InputSlider.value, 3);
            Click(side.ExitButton);
            app.Forget(guid);
        }

        // Reset (its button, then confirm) loads the default avatar under a new guid.
        [Fact]
        public void Reset_LoadsTheDefaultAvatar_UnderANewGuid()
        {
            if (!app.Wears(PlaceholderContent.Decal)) app.Toggle(PlaceholderContent.Decal);
            var before = app.Avatar;
            var guid = before.BradazaGuid;
            var reset = Find<ResetAvatar>();
            Click(reset.ResetButton);
            Assert.True(reset.ResetConfirmPopup.activeSelf);
            Click(reset.ConfirmButton);
            Assert.True(app.RunUntil(() => app.Avatar != null && app.Avatar != before && !FigureCheckBusy), "not reset");
            Assert.NotEqual(guid, app.Avatar.BradazaGuid);
            Assert.False(app.Wears(PlaceholderContent.Decal));
            Assert.True(Find<CameraController>().isEnabled);
        }

        static bool FigureCheckBusy => CollapsibleUI.FigureCheck._instance.NoClickPanel.activeSelf;

        // Rules of the send flow. An item for sale that the user does not own stops the send: the
        // upload cart opens with its price and capture mode is not entered.
        [Fact]
        public void SendToVRChat_UnownedItemForSale_OpensTheUploadCart()
        {
            if (!app.Wears(PlaceholderContent.Hair)) app.Toggle(PlaceholderContent.Hair);
            Assert.True(app.Wears(PlaceholderContent.Hair));
            var cart = AssetUploadCart.Instance;
            Click(VRChatMenu._instance.SendToVRChatBtn);
            Assert.True(cart.MainPanel.activeSelf, "upload cart not shown");
            Assert.False(VRChatMenu.isInCaptureMode);
            Assert.Equal("150", cart.TotalText.text);
            Assert.StartsWith("1 item ", cart.ItemCountText.text);
            Click(cart.CancelButton);
            Assert.False(cart.MainPanel.activeSelf);
            app.Toggle(PlaceholderContent.Hair);
        }

        // A used slot picked in the capture window saves over that avatar (its guid, the new name);
        // an unused one gives a new avatar.
        [Fact]
        public void SendToVRChat_UsedSlot_SavesOverThatAvatar()
        {
            var guid = app.SendToVRChat();
            var count = app.UserAvatarsOnServer().Count;
            app.Avatar.BradazaGuid = Bradaza.Catalog.GenerateBradazaGuid();
            Find<DesktopShareView>().AvatarName.onEndEdit.Invoke("Second take");
            Assert.Equal(guid, app.SendToVRChat(guid));
            var saved = app.UserAvatarsOnServer();
            Assert.Equal(count, saved.Count);
            Assert.Equal("Second take", saved[guid].Name);
            app.Forget(guid);
        }
    }
}
