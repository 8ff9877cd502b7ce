using System;
using System.IO;
using System.Linq;
using Bradaza.FileFormats;
using BradazaImplementationFramework;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Bradaza.Tests.Avatars.SignedInApp;

namespace Bradaza.Tests.Avatars
{
    // Issue 17, JOBS.md 23-32: screenshot, share, save, send to VRChat, load, app avatar, reset,
    // rename, delete and export, from the started app (the host's scene with the placeholder
    // content, a returning VRChat user) through the app's own buttons and handlers.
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

        // Job 23: Ctrl+P (CameraController.Capture) writes capture-<date>.png of the screen size scaled to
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

        // Job 24: the share screen: its share button captures the 3D camera to a PNG (ShareControl);
        // the pose and background buttons step the photoshoot; exit goes back to editing.
        [Fact]
        public void Share_CapturesAPicture_ThenExitsToEditing()
        {
            var share = Find<DesktopShareView>();
            app.Scene.StateControl.CurrentAppState = AppStateControl.AppState.Share;
            app.Frames(2);
            Assert.True(share.ExitShareButton.gameObject.activeSelf);
            Assert.Equal(share.backList[1], share.backList.Single(b => b.activeSelf));
            Click(share.ChangeBackground);
            Assert.Equal(share.backList[0], share.backList.Single(b => b.activeSelf));

            Click(share.ChangePose);
            Assert.True(share.photoShootObjectMale.on);
            Assert.Equal(0, share.photoShootObjectMale.photoId);

            Click(share.ShareIt);
            Assert.Equal(ShareControl.ShareStatus.Done, ShareControl.Status);
            var picture = Png(ShareControl.LastSharePath);
            Assert.Equal((Screen.width, Screen.height), (picture.width, picture.height));
            Assert.False(share.NoClickPanel.activeSelf);

            Click(share.ExitShareButton);
            Assert.True(app.RunUntil(() => app.Scene.StateControl.CurrentAppState == AppStateControl.AppState.EditAvatar, 50));
            Assert.False(share.ExitShareButton.gameObject.activeSelf);
            Assert.False(share.backList.Any(b => b.activeSelf));
        }

        // Job 25: saving (the send flow's save: AddAvatar -> AvatarItem.SaveAvatar -> NetOutfitUpsert)
        // stores the avatar with its name and items; the server lists it as a user avatar.
        [Fact]
        public void Save_StoresTheAvatar_WithItsItems()
        {
            if (!app.Wears(PlaceholderContent.Decal)) app.Toggle(PlaceholderContent.Decal);
            var guid = app.SendToVRChat();
            var saved = app.UserAvatarsOnServer();
            Assert.True(saved.ContainsKey(guid), "saved avatar not listed");
            Assert.Equal(app.Avatar.BradazaName, saved[guid].Name);
            Assert.True(saved[guid].Thumbnail != null && saved[guid].Thumbnail.width == 512);
            app.Forget(guid);
        }

        // Job 26: send to VRChat: the stand-in receives the saved avatar's guid, the status polling
        // runs to the end and the popup reports success.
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

        // Job 27: a saved avatar's slot in the settings' profile tab loads it back, equal to what was saved.
        [Fact]
        public void LoadSaved_FromItsSlot_ComesBackEqual()
        {
            if (!app.Wears(PlaceholderContent.Decal)) app.Toggle(PlaceholderContent.Decal);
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
            app.Frames(5);
            Assert.Equal(guid, app.Avatar.BradazaGuid);
            Assert.Equal(items, app.Items());
            Click(side.ExitButton);
            app.Forget(guid);
        }

        // Job 28: an app avatar (template) picked on the app-avatars screen loads with a new guid and
        // the new-avatar name, so saving it never overwrites the template.
        [Fact]
        public void AppAvatar_LoadsAsANewAvatar()
        {
            var template = BradazaAppManager.GetAppAvatars().Keys.First();
            var control = Find<AppAvatarsControl>();
            control.LoadUpAvatarSelected(template, p => { });
            Assert.True(app.RunUntil(() => control.LoadedAvatar != null && BradazaAppManager.GetCurrentAvatarItemGameObject() == control.LoadedAvatar), "app avatar not loaded");
            Assert.NotEqual(template, app.Avatar.BradazaGuid);
            Assert.Equal(AppLocalizationManager.LocalContainer.NewAvatar, app.Avatar.BradazaName);
            Assert.Equal(PlaceholderContent.MaleFigure, app.Avatar.GetComponentInChildren<Bradaza.Asset.FigureItem>(true).BradazaGuid);
        }

        // Job 29: reset (its button, then confirm) loads the default avatar under a new guid.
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

        // Job 30: renaming (the share screen's name field) renames the avatar; the name is saved with it.
        [Fact]
        public void Rename_TheNewNameIsSaved()
        {
            var name = "Renamed " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Find<DesktopShareView>().AvatarName.onEndEdit.Invoke(name);
            Assert.Equal(name, BradazaAppManager.GetCurretnAvatarItemName());
            var guid = app.SendToVRChat();
            Assert.Equal(name, app.UserAvatarsOnServer()[guid].Name);
            app.Forget(guid);
        }

        // Job 31: deleting a saved avatar takes it off the list and off the server, and the player
        // loop keeps running while the delete waits for the native library.
        [Fact]
        public void Delete_AvatarIsGone_PlayerLoopRuns()
        {
            var guid = app.SendToVRChat();
            Assert.True(app.UserAvatarsOnServer().ContainsKey(guid));
            var frame = Time.frameCount;
            var watch = System.Diagnostics.Stopwatch.StartNew();
            BradazaAppManager.DeleteAvatar(guid);
            Assert.True(watch.ElapsedMilliseconds < 100, "delete blocked the caller " + watch.ElapsedMilliseconds + " ms");
            Assert.DoesNotContain(guid, BradazaAppManager.GetUserAvatars().Keys);
            app.Frames(20);
            Assert.True(Time.frameCount > frame);
            Assert.True(app.RunUntil(() => !app.UserAvatarsOnServer().ContainsKey(guid), 200), "still on the server");
        }

        // Job 32: the export screen exports the avatar (ObjFile.Export) to an OBJ that the core's
        // importer reads back with the body's vertex count, then returns to editing.
        [Fact]
        public void Export_WritesAnObjThatParses()
        {
            var export = Find<DesktopExportView>();
            app.Scene.StateControl.CurrentAppState = AppStateControl.AppState.Export;
            Assert.True(app.RunUntil(() => app.Scene.StateControl.CurrentAppState == AppStateControl.AppState.EditAvatar, 50), "export never returned");
            Assert.False(export.ExportingInProgressPanel.activeSelf);
            Assert.True(File.Exists(export.LastExportPath));
            var body = app.Avatar.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh;
            var obj = ObjFile.Import(export.LastExportPath, weldVertices: false, weldNormals: false, weldUVs: false, autoScale: false);
            Assert.Equal(body.vertexCount, obj.verticesSrc.Count);
            Assert.Equal(body.triangles.Length / 3, File.ReadLines(export.LastExportPath).Count(l => l.StartsWith("f ")));
        }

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
