using System;
using System.Collections.Generic;
using System.Linq;
using Bradaza.Asset;
using BradazaImplementationFramework;
using CollapsibleUI;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Bradaza.Tests.Avatars
{
    /// <summary>
    /// The started app (AppScene, as the host builds it) of a returning VRChat user: the session the
    /// sign-in page gave is saved, so the start restores it (slot count, avatar lists) and reaches the
    /// edit screen signed in. Shared by the tests of a class; they reach the avatar through the app's
    /// own buttons and handlers.
    /// </summary>
    public sealed class SignedInApp : IDisposable
    {
        public readonly AppScene Scene;
        public readonly string Session;
        public readonly List<string> Log = new List<string>();

        public SignedInApp()
        {
            Engine.LogToConsole = false;
            var live = Environment.GetEnvironmentVariable("BRADAZA_SIGNED_IN_APP_LIVE_LOG");
            Scene = AppScene.Load(null, line => { lock (Log) { Log.Add(line); if (live != null) System.IO.File.AppendAllText(live, line + "\n"); } });
            Session = Scene.Web.SignIn("avatars-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            VRChatOAuthManager.Instance.SaveSessionId(Session);
            if (!Scene.RunUntil(() => Scene.InEditScreen && VRChatMenu._instance.IsLoggedInToVRChat() && VRChatMenu._instance.initialLoginDone, 3000))
                throw new InvalidOperationException("signed-in edit screen not reached: " + string.Join(", ", Scene.StateChanges) + "\n" + string.Join("\n", Log.TakeLast(40)));
            Frames(10);
        }

        public AvatarItem Avatar => BradazaAppManager.GetCurrentAvatarItem();
        public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
        public bool RunUntil(Func<bool> cond, int maxFrames = 6000) => Scene.RunUntil(cond, maxFrames);
        public void Frames(int n) => Scene.RunUntil(() => false, n);

        /// <summary>A left click on the button (nothing happens when it is hidden or not interactable).</summary>
        public static void Click(Button button) => button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));

        bool Busy => FigureCheck._instance.NoClickPanel.activeSelf;

        /// <summary>
        /// Puts the item on, or takes it off when worn, through FigureCheck.UpdateFigureWithItem (the
        /// handler the item panel's cards call); waits until the avatar has settled.
        /// </summary>
        public void Toggle(string guid)
        {
            if (!FigureCheck._instance.IsDownloaded(guid))
            {
                FigureCheck._instance.DownloadItem(guid);
                Assert.True(RunUntil(() => FigureCheck._instance.IsDownloaded(guid)), "item " + guid + " not downloaded");
            }
            if (Wears(guid)) FigureCheck._instance.UpdateFigureWithItem("None", guid);
            else FigureCheck._instance.UpdateFigureWithItem(guid, "None");
            Assert.True(RunUntil(() => !Busy && !FigureCheck._instance.IsDownloading(guid)), "item " + guid + " never settled");
            Frames(5);
        }

        public bool Wears(string guid) => Avatar.GetComponentsInChildren<ItemBase>(true).Any(i => i.BradazaGuid == guid);

        /// <summary>The guids of the items on the avatar (the avatar's own excluded), sorted.</summary>
        public string[] Items() => Avatar.GetComponentsInChildren<ItemBase>(true).Where(i => !(i is AvatarItem))
            .Select(i => i.BradazaGuid).Distinct().OrderBy(g => g).ToArray();

        /// <summary>
        /// Send to VRChat as the user does it: the menu's button (capture mode), the capture button,
        /// a slot (an unused one gives a new guid), then the send button; runs until the app shows
        /// the result popup. Returns the avatar's guid.
        /// </summary>
        public string SendToVRChat(string slot = "Empty")
        {
            var menu = VRChatMenu._instance;
            var capture = CaptureVRChatImage._instance;
            Assert.True(menu.SendToVRChatBtn.interactable, "send button not enabled");
            menu.SubmitStatusPopup.SetActive(false);
            Click(menu.SendToVRChatBtn);
            Assert.True(VRChatMenu.isInCaptureMode, "capture mode not entered");
            Click(capture.CaptureButton);
            var slotButton = capture.Scroll.content.GetComponentsInChildren<Button>().First(b => b.name == slot);
            Click(slotButton);
            Assert.True(capture.SendToVRChatButton.interactable, "send button of the capture window not enabled");
            Click(capture.SendToVRChatButton);
            Assert.True(RunUntil(() => menu.SubmitStatusPopup.activeSelf, 3000), "no result popup");
            Frames(5);
            return Avatar.BradazaGuid;
        }

        /// <summary>The user avatars as the server lists them now (BradazaAppManager.GetAvatarLists, refreshed).</summary>
        public SortedDictionary<string, Bradaza.CatalogEntry> UserAvatarsOnServer()
        {
            bool done = false;
            BradazaAppManager.GetAvatarLists((p, ok) => done = ok, true);
            Assert.True(RunUntil(() => done, 500), "avatar lists never came");
            return BradazaAppManager.GetUserAvatars();
        }

        /// <summary>Deletes a test's saved avatar (BradazaAppManager.DeleteAvatar), so the slots stay free for the next.</summary>
        public void Forget(string guid)
        {
            BradazaAppManager.DeleteAvatar(guid);
            Assert.True(RunUntil(() => !UserAvatarsOnServer().ContainsKey(guid), 200), "avatar " + guid + " still on the server");
        }

        public void Dispose()
        {
            Scene.Dispose();
            BradazaAppManager.IsLoggedIn = false;
            Engine.LogToConsole = true;
            var dump = Environment.GetEnvironmentVariable("BRADAZA_SIGNED_IN_APP_LOG");
            if (!string.IsNullOrEmpty(dump)) System.IO.File.WriteAllLines(dump, Log);
        }
    }
}
