using System;
using Bradaza;
using BradazaImplementationFramework;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace Bradaza.Tests.Account
{
    // The app's scene as the host builds it, run to the edit screen; the sign-in tests
    // then press the views' buttons as a user would.
    static class SignInScene
    {
        public static AppScene Start(ITestOutputHelper output)
        {
            Engine.LogToConsole = false;
            var scene = AppScene.Load(null, line => output.WriteLine(line));
            Assert.True(scene.RunUntil(() => scene.InEditScreen, 3000), "edit screen not reached: " + string.Join(", ", scene.StateChanges));
            return scene;
        }

        public static void End(AppScene scene)
        {
            scene.Dispose();
            // A static of the app: the next scene starts as a new run would, signed out.
            BradazaAppManager.IsLoggedIn = false;
            Engine.LogToConsole = true;
        }

        public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        /// <summary>A left click on the button (nothing happens when it is hidden or not interactable).</summary>
        public static void Click(Button button) => button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));

        /// <summary>An account made through the app's own create-account call; returns its e-mail.</summary>
        public static string MakeAccount(AppScene scene, string handle, string password)
        {
            var email = handle + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@users.example";
            Auth.AuthError? result = null;
            BradazaAppManager.CreateAccount(email, handle, password, e => result = e);
            Assert.True(scene.RunUntil(() => result != null, 500));
            Assert.Equal(Auth.AuthError.Success, result);
            return email;
        }

        /// <summary>Runs until the flow has gone through ContentInstall back to the edit screen.</summary>
        public static bool BackInEditScreen(AppScene scene, int changesBefore) =>
            scene.RunUntil(() => scene.StateChanges.Count > changesBefore && scene.StateChanges[^1] == "ContentInstall -> EditAvatar" && scene.InEditScreen, 3000);
    }
}
