using System;
using System.Linq;
using BradazaImplementationFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using State = BradazaImplementationFramework.BradazaImplementationDesktopUIControl.AppState;

namespace Host
{
    /// <summary>
    /// What a user does in the desktop flow (`--desktop`), typed one command a line on standard input;
    /// each presses the desktop controller's own buttons, waits for the app's answer and prints the screen:
    ///   splash                      the splash screen's button
    ///   signup EMAIL NAME PASSWORD  Login's create-account button, the three fields, the age gate, sign up
    ///   ok                          the result panel's OK button
    ///   back                        the back button
    ///   login EMAIL PASSWORD        the login fields and the submit button (waits through content install)
    ///   pick N                      New Avatar: drags the base-figure list to the Nth figure, the select button
    ///   new                         My Avatars' New Avatar button
    ///   edit N                      My Avatars: the Nth avatar's edit button
    ///   delete N                    My Avatars: the Nth avatar's delete button, then the dialog's confirm
    /// and the edit mode's commands (DesktopEditCommands).
    /// </summary>
    public static class DesktopCommands
    {
        static void Click(Selectable s) => ((IPointerClickHandler)s).OnPointerClick(new PointerEventData(null));

        public static void Run(AppScene scene, string line)
        {
            if (line.Trim() == "") return;
            Console.WriteLine("> " + line.Trim());
            try
            {
                Console.WriteLine("= " + Do(scene, line));
            }
            catch (Exception e)
            {
                Console.WriteLine("= failed: " + e.Message);
            }
        }

        /// <summary>Runs one command line and returns what the screen shows then.</summary>
        public static string Do(AppScene scene, string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var d = scene.Desktop;
            var args = words.Skip(1).ToArray();
            Func<bool> answered = () => !d.NoClickPanel.activeSelf;
            bool result = false;
            switch (words[0])
            {
                case "splash":
                    Click(d.SplashScreenButton);
                    break;
                case "signup":
                    Click(d.Login_CreateAccount);
                    d.CreateAccount_EmailInput.text = args[0];
                    d.CreateAccount_UsernameInput.text = args[1];
                    d.CreateAccount_PasswordInput.text = args[2];
                    if (!d.AgeGateToggle.isOn) Click(d.AgeGateToggle);
                    Click(d.CreateAccount_SignUpButton);
                    result = true;
                    break;
                case "ok":
                    Click(d.NetworkDataPanel_OkayButton);
                    break;
                case "back":
                    Click(d.BackButton_BackButton);
                    break;
                case "login":
                    d.Login_UsernameInput.text = args[0];
                    d.Login_PasswordInput.text = args[1];
                    Click(d.Login_SubmitCredentialsButton);
                    result = true;
                    answered = () => d.CurrentAppState == State.Login ? !d.NoClickPanel.activeSelf
                        : d.CurrentAppState != State.ContentInstall && !d.NoClickPanel.activeSelf;
                    break;
                case "pick":
                    var figures = BradazaAppManager.GetAppAvatarGuids().Count;
                    var drag = d.NewAvatar_ScrollRect.GetComponent<ScrollRectControl>();
                    var at = new PointerEventData(null);
                    drag.OnBeginDrag(at);
                    at.position = new Vector2(400, 0);
                    drag.OnDrag(at);
                    d.NewAvatar_ScrollRect.onValueChanged.Invoke(new Vector2(figures < 2 ? 0 : (int.Parse(args[0]) - 1) / (float)(figures - 1), 0));
                    drag.OnEndDrag(at);
                    Click(d.NewAvatar_SelectedAvatarButton);
                    answered = () => d.CurrentAppState == State.EditAvatar && !d.NoClickPanel.activeSelf;
                    break;
                case "new":
                    Click(d.MyAvatars_NewAvatarButton);
                    break;
                case "edit":
                    Click(d.MyAvatars_ScrollRectContentObject.GetChild(int.Parse(args[0]) - 1).GetComponentsInChildren<Button>().First(b => b.name == "Edit_Button_Button"));
                    answered = () => d.CurrentAppState == State.EditAvatar && !d.NoClickPanel.activeSelf;
                    break;
                case "delete":
                    var tile = d.MyAvatars_ScrollRectContentObject.GetChild(int.Parse(args[0]) - 1);
                    Click(tile.GetComponentsInChildren<Button>().First(b => b.name == "DeleteButton"));
                    Click(d.DeleteDialogConfirmButton);
                    break;
                default:
                    return DesktopEditCommands.Do(scene, d, words[0], args) ?? "unknown command";
            }
            scene.RunUntil(answered, 3000);
            return Screen(d, result);
        }

        /// <summary>What the screen shows: the state, the result panel's text (result: after a request), the avatars of the lists.</summary>
        static string Screen(BradazaImplementationDesktopUIControl d, bool result)
        {
            var s = d.CurrentAppState.ToString();
            if (result && d.CurrentAppState <= State.ForgotPassword) s += ", result panel: " + d.NetworkDataPanel_DisplayText.text;
            if (d.CurrentAppState == State.NewAvatar)
                s += ", base figures: " + string.Join(", ", BradazaAppManager.GetAppAvatarGuids().Select((g, i) => (i + 1) + " " + BradazaAppManager.GetAvatarName(g)));
            if (d.CurrentAppState == State.MyAvatars)
                s += ", my avatars: " + string.Join(", ", d.MyAvatars_ScrollRectContentObject.Cast<Transform>().Where(t => t.gameObject.activeSelf)
                    .Select((t, i) => (i + 1) + " " + t.GetComponentsInChildren<Text>().First(x => x.name == "Name").text));
            if (d.CurrentAppState == State.EditAvatar)
            {
                var avatar = BradazaAppManager.GetCurrentAvatarItem();
                s += ", avatar \"" + avatar?.BradazaName + "\" " + avatar?.BradazaGuid + " with figure \"" + avatar?.GetComponentInChildren<Bradaza.Asset.FigureItem>()?.name + "\"";
            }
            return s;
        }
    }
}
