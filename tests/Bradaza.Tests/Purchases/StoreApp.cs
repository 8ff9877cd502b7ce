using System;
using System.Collections.Generic;
using System.Linq;
using BradazaImplementationFramework;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Bradaza.Tests.Purchases
{
    /// <summary>
    /// The started app (AppScene as the host builds it) at the edit screen, signed in through the
    /// VRChat menu's login button as a new user (no coins, no cards). Shared by a test class; the
    /// tests go through the app's own buttons.
    /// </summary>
    public sealed class StoreApp : IDisposable
    {
        public readonly AppScene Scene;
        public readonly List<string> Log = new List<string>();

        public StoreApp()
        {
            Engine.LogToConsole = false;
            Scene = AppScene.Load(null, line => { lock (Log) Log.Add(line); });
            if (!Scene.RunUntil(() => Scene.InEditScreen, 3000))
                throw new InvalidOperationException("edit screen not reached: " + string.Join(", ", Scene.StateChanges));
            var menu = Find<VRChatMenu>();
            VRChatOAuthManager.Instance.SaveUsername("store-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Click(menu.LoginToSaveBtn);
            if (!Scene.RunUntil(() => menu.IsLoggedInToVRChat() && !menu.Loading.activeSelf, 3000))
                throw new InvalidOperationException("not signed in:\n" + string.Join("\n", Log.TakeLast(30)));
            Frames(5);
        }

        public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
        public bool RunUntil(Func<bool> cond, int maxFrames = 6000) => Scene.RunUntil(cond, maxFrames);
        public void Frames(int n) => Scene.RunUntil(() => false, n);

        /// <summary>A left click on the button (nothing happens when it is hidden or not interactable).</summary>
        public static void Click(Button button) => button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));

        public void Dispose()
        {
            Scene.Dispose();
            BradazaAppManager.IsLoggedIn = false;
            Engine.LogToConsole = true;
        }
    }
}
