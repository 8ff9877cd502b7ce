using System;
using System.Collections.Generic;
using System.Linq;
using Bradaza.Asset;
using BradazaImplementationFramework;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using DesktopState = BradazaImplementationFramework.BradazaImplementationDesktopUIControl.AppState;

namespace Bradaza.Tests.Desktop
{
    /// <summary>
    /// The desktop flow's scene (AppScene.LoadDesktop, as `--desktop` builds it) of a new account, taken
    /// through its buttons to the edit mode with the male base figure. Shared by a test class; the tests
    /// press the controller's own buttons.
    /// </summary>
    public sealed class DesktopEditMode : IDisposable
    {
        public readonly AppScene Scene;
        public readonly List<string> Log = new List<string>();
        public BradazaImplementationDesktopUIControl D => Scene.Desktop;

        public DesktopEditMode()
        {
            Engine.LogToConsole = false;
            Scene = AppScene.LoadDesktop(null, line => { lock (Log) Log.Add(line); });
            var email = "edit-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@users.example";
            Expect(RunUntil(() => D.CurrentAppState == DesktopState.Splash, 3000), "no splash");
            foreach (var command in new[] { "splash", $"signup {email} edit edit-pass", "ok", $"login {email} edit-pass" })
                DesktopCommands.Do(Scene, command);
            OpenNewAvatar();
        }

        void Expect(bool ok, string what)
        {
            if (!ok) throw new InvalidOperationException(what + ": " + string.Join(", ", Scene.StateChanges) + "\n" + string.Join("\n", Log.TakeLast(30)));
        }

        /// <summary>From New Avatar (or My Avatars, through its New Avatar button): picks the male base figure.</summary>
        public void OpenNewAvatar()
        {
            if (D.CurrentAppState == DesktopState.MyAvatars) DesktopCommands.Do(Scene, "new");
            Expect(RunUntil(() => D.CurrentAppState == DesktopState.NewAvatar, 1000), "no New Avatar");
            DesktopCommands.Do(Scene, "pick 2"); // the male base figure
            Expect(RunUntil(() => D.CurrentAppState == DesktopState.EditAvatar && !D.NoClickPanel.activeSelf, 3000), "edit mode not reached");
            Frames(5);
        }

        /// <summary>Leaves the avatar unsaved (back, then the save dialog's "don't save") and opens a new one.</summary>
        public void StartOver()
        {
            Click(D.BackButton_BackButton);
            Click(D.SavePanel_DontSave);
            OpenNewAvatar();
        }

        public AvatarItem Avatar => BradazaAppManager.GetCurrentAvatarItem();
        public bool RunUntil(Func<bool> cond, int maxFrames = 6000) => Scene.RunUntil(cond, maxFrames);
        public void Frames(int n) => Scene.RunUntil(() => false, n);
        public bool Wears(string guid) => Avatar.GetComponentsInChildren<ItemBase>(true).Any(i => i.BradazaGuid == guid);

        /// <summary>A left click (nothing happens when it is hidden or not interactable).</summary>
        public static void Click(Selectable s) => ((IPointerClickHandler)s).OnPointerClick(new PointerEventData(null));

        /// <summary>The Clothing (or Body) button, the sub-category's button and the item's card (pressed again
        /// once a download it starts is done); waits until the avatar wears it.</summary>
        public void Pick(string subCategory, string guid, bool body = false)
        {
            Click(body ? D.EditMode_BodyButton : D.EditMode_ClothingButton);
            Frames(1);
            Click(D.EditMode_SubCategoryNameScrollContentObject.transform.Find(subCategory).GetComponent<Button>());
            Expect(RunUntil(() => D.EditMode_SelectionItemPanel.transform.Find(guid) != null, 300), "no card " + guid);
            Click(D.EditMode_SelectionItemPanel.transform.Find(guid).GetComponent<Button>());
            if (!RunUntil(() => Wears(guid) && !D.NoClickPanel.activeSelf, 600))
                Click(D.EditMode_SelectionItemPanel.transform.Find(guid).GetComponent<Button>());
            Expect(RunUntil(() => Wears(guid) && !D.NoClickPanel.activeSelf, 600), "item " + guid + " not put on");
            Frames(5);
        }

        public void Dispose()
        {
            Scene.Dispose();
            BradazaAppManager.IsLoggedIn = false;
            Engine.LogToConsole = true;
        }
    }
}
