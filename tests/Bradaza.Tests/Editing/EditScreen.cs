using System;
using System.Linq;
using Bradaza.Asset;
using BradazaImplementationFramework;
using CollapsibleUI;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Bradaza.Tests.Editing
{
    /// <summary>
    /// One started app (AppScene, as the host builds it) on the edit screen with the male base avatar,
    /// shared by the tests of a class. Tests reach the avatar only through the app's own handlers.
    /// </summary>
    public sealed class EditScreen : IDisposable
    {
        public readonly AppScene Scene;
        public readonly System.Collections.Generic.List<string> Log = new System.Collections.Generic.List<string>();

        public EditScreen()
        {
            Engine.LogToConsole = false;
            Scene = AppScene.Load(null, line => { lock (Log) Log.Add(line); });
            if (!Scene.RunUntil(() => Scene.InEditScreen, 10000))
                throw new InvalidOperationException("edit screen not reached: " + string.Join(", ", Scene.StateChanges));
            Scene.RunUntil(() => false, 10);
            CloseNotices();
        }

        /// <summary>The user closes the start or premium notice shown (BetaPopup; the camera is paused while one is open).</summary>
        public void CloseNotices()
        {
            var notices = UnityEngine.Object.FindObjectOfType<BetaPopup>();
            if (notices.StartPopupPanel.activeSelf) notices.OkayStartupButton.onClick.Invoke();
            if (notices.PremiumPopupPanel.activeSelf) notices.OkayPremiumButton.onClick.Invoke();
        }

        public AvatarItem Avatar => BradazaAppManager.GetCurrentAvatarItem();
        public SelectionPanelManager Panel => UnityEngine.Object.FindObjectOfType<SelectionPanelManager>();

        public bool RunUntil(Func<bool> cond, int maxFrames = 6000) => Scene.RunUntil(cond, maxFrames);
        public void Frames(int n) => Scene.RunUntil(() => false, n);

        /// <summary>True while FigureCheck's input blocker is up (an item is being put on or taken off).</summary>
        public bool Busy => FigureCheck._instance.NoClickPanel.activeSelf;

        /// <summary>The user opens the sub-category (its button) and clicks the item's card; waits until the avatar has settled.</summary>
        public void Pick(string subCategory, string id)
        {
            Assert.True(Panel.SetSelectionFromGuid(subCategory, false), "no sub-category " + subCategory);
            var card = Panel.GetComponentsInChildren<ItemSelection>().FirstOrDefault(c => c.name == id);
            Assert.True(card != null, "no card " + id + " in " + subCategory);
            card.GetComponent<Button>().onClick.Invoke();
            Assert.True(RunUntil(() => !Busy && !FigureCheck._instance.IsDownloading(id)), "item " + id + " never settled");
            Frames(5);
            CloseNotices();
        }

        public bool Wears(string guid) => Avatar.CompoundManager.GetCompoundItem(guid) != null;

        /// <summary>Takes the item off through the panel when the avatar wears it (a test's own start state).</summary>
        public void TakeOff(string subCategory, string guid)
        {
            if (Wears(guid)) Pick(subCategory, guid);
        }

        public void Dispose()
        {
            Scene.Dispose();
            Engine.LogToConsole = true;
            var dump = Environment.GetEnvironmentVariable("BRADAZA_EDIT_SCREEN_LOG");
            if (!string.IsNullOrEmpty(dump)) System.IO.File.AppendAllLines(dump, Log);
        }
    }
}
