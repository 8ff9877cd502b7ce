using System;
using System.IO;
using System.Linq;
using Bradaza.Asset;
using BradazaImplementationFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DesktopUIControl = BradazaImplementationFramework.BradazaImplementationDesktopUIControl;

namespace Host
{
    /// <summary>
    /// The desktop flow's edit mode (`--desktop`), typed one command a line (DesktopCommands passes on
    /// what it does not know); each presses the controller's own buttons and prints what came out:
    ///   clothing | body     the Clothing / Body button (the sub-categories it lists)
    ///   sub NAME            a sub-category's button (its item cards)
    ///   card GUID           an item card: puts the item on in place of the sub-category's (an item not
    ///                       yet downloaded downloads; press it again)
    ///   undo | redo         the undo / redo button
    ///   spin on|off         the auto-spin toggle, then how far the spinner turns in 4 seconds
    ///   share               the share button; then capture, animation, background, foreground and
    ///                       exit press the share panel's buttons
    ///   name TEXT           types TEXT into the avatar's name field and presses Enter
    ///   save | dontsave     the save dialog's buttons (the back button shows the dialog)
    ///   export              the export button; waits until the export is done
    /// </summary>
    public static class DesktopEditCommands
    {
        static void Click(Selectable s) => ((IPointerClickHandler)s).OnPointerClick(new PointerEventData(null));
        static AvatarItem Avatar => BradazaAppManager.GetCurrentAvatarItem();
        static string Items() => Avatar == null ? "" : string.Join(", ", Avatar.GetComponentsInChildren<ItemBase>(true)
            .Where(i => i is CompoundItem).Select(i => i.BradazaName).Distinct().OrderBy(s => s));
        static string Buttons(Transform holder) => string.Join(", ", holder.Cast<Transform>().Select(t => t.name));

        /// <summary>What the command printed, or null for a command it does not know.</summary>
        public static string Do(AppScene scene, DesktopUIControl d, string command, string[] args)
        {
            string before = Items();
            Func<bool> changed = () => Items() != before;
            switch (command)
            {
                case "clothing":
                case "body":
                    Click(command == "body" ? d.EditMode_BodyButton : d.EditMode_ClothingButton);
                    scene.RunUntil(() => false, 2);
                    return "sub-categories: " + Buttons(d.EditMode_SubCategoryNameScrollContentObject.transform);
                case "sub":
                    var shown = Buttons(d.EditMode_SelectionItemPanel.transform);
                    Click(d.EditMode_SubCategoryNameScrollContentObject.transform.Find(args[0]).GetComponent<Button>());
                    scene.RunUntil(() => Buttons(d.EditMode_SelectionItemPanel.transform) != shown, 300);
                    scene.RunUntil(() => false, 2);
                    return "cards: " + Buttons(d.EditMode_SelectionItemPanel.transform);
                case "card":
                    Click(d.EditMode_SelectionItemPanel.transform.Find(args[0]).GetComponent<Button>());
                    scene.RunUntil(changed, 600);
                    scene.RunUntil(() => false, 20);
                    return "items: " + Items() + "; undo " + On(d.EditMode_UndoButton) + ", redo " + On(d.EditMode_RedoButton) + "; reaction triggers on the avatar's Animator: " + Reactions();
                case "undo":
                case "redo":
                    Click(command == "undo" ? d.EditMode_UndoButton : d.EditMode_RedoButton);
                    scene.RunUntil(changed, 600);
                    break;
                case "spin":
                    if (d.EditMode_AutoSpinToggle.isOn != (args[0] == "on")) Click(d.EditMode_AutoSpinToggle);
                    float from = d.AvatarSpinner.transform.localEulerAngles.y, start = Time.time;
                    scene.RunUntil(() => Time.time - start >= 4f, 100000);
                    return "auto-spin " + d.EditMode_AutoSpinToggle.isOn + ": the spinner turned from " + from.ToString("0.#")
                        + " to " + d.AvatarSpinner.transform.localEulerAngles.y.ToString("0.#") + " degrees in 4 s";
                case "share":
                    Click(d.EditMode_ShareButton);
                    return Share(d);
                case "capture":
                    Click(d.ShareCaptureButton);
                    var picture = new Texture2D(2, 2);
                    picture.LoadImage(File.ReadAllBytes(ShareControl.LastSharePath));
                    return "share " + ShareControl.Status + ": " + ShareControl.LastSharePath + " (" + picture.width + "x" + picture.height + ")";
                case "animation":
                    Click(d.ShareToggleAnimationsButton);
                    return Share(d);
                case "background":
                    Click(d.ShareToggleBackgroundButton);
                    return Share(d);
                case "foreground":
                    Click(d.ShareToggleForegroundButton);
                    return Share(d);
                case "exit":
                    Click(d.ShareExitButton);
                    scene.RunUntil(() => false, 2);
                    return "share view: " + d.isViewerMode + ", edit panel: " + d.EditModePanel.on;
                case "name":
                    Click(d.EditMode_AvatarNameInput);
                    d.EditMode_AvatarNameInput.text = string.Join(" ", args);
                    d.EditMode_AvatarNameInput.OnSubmit(new BaseEventData(null));
                    return "avatar name: " + BradazaAppManager.GetCurretnAvatarItemName();
                case "save":
                case "dontsave":
                    var guid = Avatar?.BradazaGuid;
                    Click(command == "save" ? d.SavePanel_Save : d.SavePanel_DontSave);
                    scene.RunUntil(() => d.CurrentAppState != DesktopUIControl.AppState.EditAvatar && !d.NoClickPanel.activeSelf, 3000);
                    return d.CurrentAppState + ", my avatars: " + string.Join(", ", d.MyAvatars_ScrollRectContentObject.GetComponentsInChildren<Text>()
                        .Where(t => t.name == "Name").Select(t => t.text)) + "; avatar " + guid + " on the server: " + OnServer(scene, guid);
                case "export":
                    Click(d.EditMode_ExportButton);
                    var export = d.ExportControl.GetComponent<DesktopExportView>();
                    bool busy = d.ExportingInProgressPanel.activeSelf;
                    scene.RunUntil(() => !d.ExportControl.activeSelf, 3000);
                    var meshes = System.Text.Json.JsonDocument.Parse(File.ReadAllText(export.LastExportPath + ".json")).RootElement.EnumerateArray()
                        .Where(e => e.GetProperty("type").GetString() == "skinmesh").Select(e => e.GetProperty("name").GetString());
                    return "export panel up while running: " + busy + ", done: " + !d.ExportControl.activeSelf + "; the exporter got "
                        + export.LastExportPath + " with the meshes " + string.Join(", ", meshes);
                default:
                    return null;
            }
            scene.RunUntil(() => false, 5);
            return "items: " + Items() + "; undo " + On(d.EditMode_UndoButton) + ", redo " + On(d.EditMode_RedoButton);
        }

        static string On(Button b) => b.interactable ? "on" : "off";

        /// <summary>The reaction triggers set on the avatar's Animator so far (the stand-in keeps them).</summary>
        static string Reactions()
        {
            var set = (System.Collections.Generic.HashSet<int>)typeof(Animator).GetField("m_Triggers",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Avatar.GetComponent<Animator>());
            var names = new[] { "Headwear", "Top", "Armwear", "Bottom", "Footwear" }.Where(n => set.Contains(Animator.StringToHash(n)));
            return names.Any() ? string.Join(", ", names) : "none";
        }

        static string Share(DesktopUIControl d)
        {
            return "share view: " + d.isViewerMode + ", pose " + Avatar.GetComponent<Animator>().runtimeAnimatorController?.name
                + ", background " + ShareBackgroundControl.GetCurrentBackground() + ", foreground "
                + (BackgroundForegroundCTRL.Foregrounds.FirstOrDefault(f => f.activeSelf)?.name ?? "none");
        }

        /// <summary>How the server's list of the account's avatars (fetched again) names the avatar.</summary>
        static string OnServer(AppScene scene, string guid)
        {
            bool done = false;
            BradazaAppManager.GetAvatarLists((p, ok) => done = ok, true);
            scene.RunUntil(() => done, 500);
            return guid != null && BradazaAppManager.GetUserAvatars().TryGetValue(guid, out var entry) ? "\"" + entry.Name + "\"" : "not listed";
        }
    }
}
