using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using BradazaImplementationFramework;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Bradaza.Tests.Desktop.DesktopEditMode;
using DesktopState = BradazaImplementationFramework.BradazaImplementationDesktopUIControl.AppState;

namespace Bradaza.Tests.Desktop
{
    // The desktop controller's edit mode, reached from the desktop start: undo/redo, auto-spin, the
    // reaction animation, share, rename and save, and export, each through the controller's buttons.
    [Collection("Unity engine")]
    public class DesktopEditTests : IClassFixture<DesktopEditMode>
    {
        readonly DesktopEditMode app;

        public DesktopEditTests(DesktopEditMode app)
        {
            this.app = app;
            if (app.D.CurrentAppState != DesktopState.EditAvatar) app.OpenNewAvatar();
        }

        BradazaImplementationDesktopUIControl D => app.D;

        // Two picks, undo twice (redo once between), a new pick clears redo; the buttons follow.
        [Fact]
        public void UndoRedo_StepThroughThePicks_ANewPickClearsRedo()
        {
            app.StartOver();
            Assert.False(D.EditMode_UndoButton.interactable);
            app.Pick("FullBodyTattoos", PlaceholderContent.MaleFigure, body: true); // the figure it has
            app.Pick("Bottoms", PlaceholderContent.Bottom);
            Assert.True(D.EditMode_UndoButton.interactable);
            Click(D.EditMode_UndoButton);
            Assert.True(app.RunUntil(() => !app.Wears(PlaceholderContent.Bottom), 600), "undo left the bottom on");
            Assert.False(D.EditMode_UndoButton.interactable); // one pick left: nothing to go back to
            Click(D.EditMode_RedoButton);
            Assert.True(app.RunUntil(() => app.Wears(PlaceholderContent.Bottom), 600), "redo did not put the bottom back");
            Assert.False(D.EditMode_RedoButton.interactable);
            Click(D.EditMode_UndoButton);
            Assert.True(app.RunUntil(() => !app.Wears(PlaceholderContent.Bottom), 600));
            Assert.True(D.EditMode_RedoButton.interactable);
            app.Pick("Bottoms", PlaceholderContent.Bottom);
            Assert.False(D.EditMode_RedoButton.interactable);
            Assert.True(D.EditMode_UndoButton.interactable);
        }

        // The auto-spin toggle: the spinner, holding the avatar, turns while on and stands while off.
        [Fact]
        public void AutoSpin_TurnsWhileOn_StopsWhenOff()
        {
            var spinner = D.AvatarSpinner.transform;
            Assert.Same(spinner, app.Avatar.transform.parent);
            if (D.EditMode_AutoSpinToggle.isOn) Click(D.EditMode_AutoSpinToggle);
            var angle = spinner.localEulerAngles.y;
            app.Frames(300);
            Assert.Equal(angle, spinner.localEulerAngles.y);
            Click(D.EditMode_AutoSpinToggle);
            Assert.True(app.RunUntil(() => spinner.localEulerAngles.y != angle, 600), "the spinner did not turn");
        }

        // An item put on in the edit mode sets its reaction trigger on the avatar's Animator when the roll says so.
        [Fact]
        public void ReactionAnimation_TriggerSetWhenTheRollSaysSo()
        {
            var animator = app.Avatar.GetComponent<Animator>();
            var triggers = (System.Collections.Generic.HashSet<int>)typeof(Animator)
                .GetField("m_Triggers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(animator);
            for (int i = 0; i < 10 && !triggers.Contains(Animator.StringToHash("Bottom")); i++)
                app.Pick("Bottoms", PlaceholderContent.Bottom); // half the rolls play the reaction
            Assert.Contains(Animator.StringToHash("Bottom"), triggers);
            Assert.Same(animator, ReponseAnimationControl.ResponseAnimator);
        }

        // Share: its button opens the share view; capture writes a picture, the animation, background and
        // foreground buttons step the photoshoot and backdrops; exit returns to the edit mode.
        [Fact]
        public void Share_CapturesAPicture_ThenExitReturnsToEditing()
        {
            Click(D.EditMode_ShareButton);
            Assert.True(D.isViewerMode);
            var animator = app.Avatar.GetComponent<Animator>();
            Assert.Equal("Backdrop1", ShareBackgroundControl.GetCurrentBackground());
            Click(D.ShareCaptureButton);
            Assert.Equal(ShareControl.ShareStatus.Done, ShareControl.Status);
            var picture = new Texture2D(2, 2);
            Assert.True(picture.LoadImage(File.ReadAllBytes(ShareControl.LastSharePath)));
            Assert.Equal((Screen.width, Screen.height), (picture.width, picture.height));
            Click(D.ShareToggleAnimationsButton);
            Assert.Equal("Pose2", animator.runtimeAnimatorController.name);
            Click(D.ShareToggleBackgroundButton);
            Assert.Equal("Backdrop2", ShareBackgroundControl.GetCurrentBackground());
            Click(D.ShareToggleForegroundButton);
            Assert.True(D.ForegroundObjects[0].activeSelf);
            Click(D.ShareExitButton);
            Assert.False(D.isViewerMode);
            Assert.Equal("ReadyRoom_View", ShareBackgroundControl.GetCurrentBackground());
            Assert.False(D.ForegroundObjects[0].activeSelf);
            Assert.Equal(DesktopState.EditAvatar, D.CurrentAppState);
        }

        // Rename (the name field) and save: My Avatars and the server list the avatar under the typed
        // name; "don't save" discards the next one.
        [Fact]
        public void RenameAndSave_ListedOnMyAvatarsAndTheServer_DontSaveDiscards()
        {
            var name = "Desk " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Click(D.EditMode_AvatarNameInput);
            D.EditMode_AvatarNameInput.text = name;
            D.EditMode_AvatarNameInput.OnSubmit(new UnityEngine.EventSystems.BaseEventData(null));
            var guid = app.Avatar.BradazaGuid;
            Click(D.BackButton_BackButton);
            Click(D.SavePanel_Save);
            Assert.True(app.RunUntil(() => D.CurrentAppState == DesktopState.MyAvatars && !D.NoClickPanel.activeSelf, 3000), "not saved");
            Assert.Contains(name, D.MyAvatars_ScrollRectContentObject.GetComponentsInChildren<Text>().Select(t => t.text));
            bool listed = false;
            BradazaAppManager.GetAvatarLists((p, ok) => listed = ok, true);
            Assert.True(app.RunUntil(() => listed, 500));
            Assert.Equal(name, BradazaAppManager.GetUserAvatars()[guid].Name);

            app.OpenNewAvatar();
            var discarded = app.Avatar;
            var discardedGuid = discarded.BradazaGuid;
            Click(D.BackButton_BackButton);
            Click(D.SavePanel_DontSave);
            Assert.True(app.RunUntil(() => D.CurrentAppState == DesktopState.MyAvatars, 300));
            app.Frames(1);
            Assert.True(discarded == null);
            Assert.DoesNotContain(discardedGuid, BradazaAppManager.GetUserAvatars().Keys);
        }

        // Export: the export button shows the export control, which exports the avatar with its items
        // through the exporter program with the in-progress panel up, then raises its done event, which
        // hides both.
        [Fact]
        public void Export_HandsTheAvatarWithItsItemsToTheExporter_ThenDone()
        {
            if (!app.Wears(PlaceholderContent.Bottom)) app.Pick("Bottoms", PlaceholderContent.Bottom);
            Click(D.EditMode_ExportButton);
            Assert.True(D.ExportControl.activeSelf);
            Assert.True(D.ExportingInProgressPanel.activeSelf);
            Assert.True(app.RunUntil(() => !D.ExportControl.activeSelf, 3000), "no done event");
            Assert.False(D.ExportingInProgressPanel.activeSelf);
            var path = D.ExportControl.GetComponent<DesktopExportView>().LastExportPath;
            Assert.Equal(path, File.ReadAllLines(Path.Combine(Path.GetDirectoryName(path), "exporter-calls.txt")).Last());
            var meshes = JsonDocument.Parse(File.ReadAllText(path + ".json")).RootElement.EnumerateArray()
                .Where(e => e.GetProperty("type").GetString() == "skinmesh").Select(e => e.GetProperty("name").GetString()).ToList();
            Assert.Contains("Body", meshes);
            Assert.Contains("Placeholder Bottom Mesh", meshes);
        }
    }
}
