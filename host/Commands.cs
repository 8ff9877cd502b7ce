/*
 * Runs one typed line against the running app: Run splits it into a command word and an optional
 * argument, then Do acts the way a user would by invoking the click handlers of the app's own
 * buttons. After each action it steps the scene with RunUntil until the app reacts or a step
 * budget runs out, and it returns a summary that Run prints after "= ". The "save" command records
 * the saved avatar's guid in lastSaved, and "load" uses it when given no guid, so load without an
 * argument only finds a slot after a save. Any exception is printed as a "failed" line, so later
 * lines still run.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Bradaza.Asset;
using BradazaImplementationFramework;
using CollapsibleUI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// What a user does on the edit screen, typed into the host one command a line on standard input
    /// (run once the edit screen shows); each presses the app's own buttons and prints what came out:
    ///   signin NAME  the VRChat menu's login button (the sign-in stand-in signs NAME in)
    ///   wear GUID    the item's card in the item panel (its category, its sub-category, the card): puts
    ///                the item on, or takes it off
    ///   save         Send to VRChat: capture, the first unused slot, send (saves, then uploads)
    ///   load [GUID]  the settings' profile tab, that avatar's slot (default: the one saved last)
    ///   items        the items on the avatar
    ///   click NAME   the shown button of that name (e.g. a notice's BetaPopup.Link or BetaPopup.OkayStartupButton)
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// A ConcurrentQueue lets one thread add lines while another takes them, with no locking.
        /// </summary>
        public static readonly ConcurrentQueue<string> Pending = new ConcurrentQueue<string>();
        /// <summary>
        /// Stays null until a "save" gets as far as reading the avatar's guid.
        /// </summary>
        static string lastSaved;

        /// <summary>
        /// Calls the handler directly, with no raycast, so a covered button still fires; Unity's
        /// Button ignores the click if it is inactive or not interactable.
        /// </summary>
        static void Click(Button b) => b.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
        static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
        static AvatarItem Avatar => BradazaAppManager.GetCurrentAvatarItem();
        /// <summary>
        /// Includes inactive children but leaves out the avatar root; Distinct and OrderBy make the
        /// list stable, so entries with the same type and guid print once.
        /// </summary>
        static string Items() => string.Join(", ", Avatar.GetComponentsInChildren<ItemBase>(true).Where(i => !(i is AvatarItem))
            .Select(i => i.GetType().Name + " " + i.BradazaGuid).Distinct().OrderBy(s => s));

        public static void Run(AppScene scene, string line)
        {
            // A limit of 2 keeps the rest of the line as one argument, so "click A B" looks for a
            // button named "A B"; blank lines return before anything is printed.
            var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            Console.WriteLine("> " + line.Trim());
            try
            {
                Console.WriteLine("= " + Do(scene, words[0], words.Length > 1 ? words[1].Trim() : null));
            }
            catch (Exception e)
            {
                Console.WriteLine("= failed: " + e.Message);
            }
        }

        static string Do(AppScene scene, string command, string arg)
        {
            var menu = VRChatMenu._instance;
            switch (command)
            {
                case "signin":
                    VRChatOAuthManager.Instance.SaveUsername(arg);
                    Click(menu.LoginToSaveBtn);
                    // The result of RunUntil is ignored, so the reply reports whatever state the
                    // app is in when the wait ends.
                    scene.RunUntil(() => menu.IsLoggedInToVRChat() && menu.initialLoginDone && !menu.Loading.activeSelf, 1500);
                    return "signed in: " + menu.IsLoggedInToVRChat() + ", user " + menu.VRChatEmailDisplay.text + ", avatar slots " + menu.AvatarSlotCount;
                case "wear":
                {
                    // The catalogue path of the item ("Top/Category/SubCategory/guid") names the buttons to press.
                    var path = BaseFigure._instance.CatalogData.Values.SelectMany(p => p).FirstOrDefault(p => p.EndsWith("/" + arg));
                    if (path == null) return "no card for " + arg;
                    var parts = path.Split('/');
                    // For "Top/Clothing/Shirts/abc", parts has 4 entries, so sub is "Shirts" and
                    // category is "Clothing"; for a three-part path, category equals sub.
                    string sub = parts[parts.Length - 2], category = parts.Length > 3 ? parts[parts.Length - 3] : sub;
                    var panel = Find<SelectionPanelManager>();
                    // With last set, the last button of that name is taken, so a sub-category
                    // named like its category resolves to the later one in the hierarchy.
                    Button Shown(string name, bool last = false) => last ? panel.GetComponentsInChildren<Button>().LastOrDefault(b => b.name == name)
                                                                         : panel.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == name);
                    if (!scene.RunUntil(() => Shown(category) != null, 300)) return "no category " + category + " in the item panel";
                    Click(Shown(category));
                    // Unlike the category, the sub-category is looked up right after the click,
                    // with no wait.
                    if (Shown(sub, true) == null) return "no sub-category " + sub + " in " + category;
                    Click(Shown(sub, true));
                    var card = panel.GetComponentsInChildren<ItemSelection>().FirstOrDefault(c => c.name == arg);
                    if (card == null) return "no card for " + arg + " in " + category + " / " + sub;
                    Click(card.GetComponent<Button>());
                    scene.RunUntil(() => !FigureCheck._instance.IsDownloading(arg) && !FigureCheck._instance.NoClickPanel.activeSelf, 1500);
                    // A condition that is never true always spends the full budget, giving the app
                    // 5 more steps to attach the item before Items is read.
                    scene.RunUntil(() => false, 5);
                    return "pressed " + category + " / " + sub + " / card; items: " + Items();
                }
                case "click":
                {
                    // Checking activeInHierarchy skips hidden buttons that have the same name.
                    Button Shown() => UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == arg && b.gameObject.activeInHierarchy);
                    if (!scene.RunUntil(() => Shown() != null, 100)) return "no button " + arg + " shown";
                    Click(Shown());
                    scene.RunUntil(() => false, 5);
                    return "pressed " + arg;
                }
                case "save":
                {
                    var capture = CaptureVRChatImage._instance;
                    // The popup is hidden first, so the wait below sees a new popup rather than
                    // one left over from an earlier save.
                    menu.SubmitStatusPopup.SetActive(false);
                    Click(menu.SendToVRChatBtn);
                    if (!VRChatMenu.isInCaptureMode) return "not in capture mode (sign in first; items for sale must be owned)";
                    Click(capture.CaptureButton);
                    // The first slot button named "Empty" in the scroll content is used.
                    var slot = capture.Scroll.content.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == "Empty");
                    if (slot == null) return "no unused avatar slot";
                    Click(slot);
                    Click(capture.SendToVRChatButton);
                    scene.RunUntil(() => menu.SubmitStatusPopup.activeSelf, 3000);
                    var guid = lastSaved = Avatar.BradazaGuid;
                    scene.RunUntil(() => !VRChatAppNetwork._instance.IsAvatarBeingProcessed(guid), 1500);
                    var saved = BradazaAppManager.GetUserAvatars().TryGetValue(guid, out var entry);
                    // If the guid is not in the user list, entry is null and the thumbnail size
                    // prints as "x".
                    return "saved " + guid + " \"" + Avatar.BradazaName + "\" (in the user list: " + saved + ", thumbnail " + entry?.Thumbnail?.width + "x" + entry?.Thumbnail?.height
                        + "); popup: " + menu.SubmitStatusMainText.text + " " + menu.SubmitStatusSubText.text + "; items: " + Items();
                }
                case "load":
                {
                    arg = arg ?? lastSaved;
                    // The old avatar is kept so the wait can tell when a different avatar object
                    // has replaced it.
                    var before = Avatar;
                    var profile = Find<SettingsProfile>();
                    Click(Find<SettingsSide>().SettingsButton);
                    var slot = profile.AvatarSlotParent.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == arg);
                    if (slot == null) return "no slot for " + arg;
                    Click(slot);
                    scene.RunUntil(() => Avatar != null && Avatar != before && !profile.LoadingObject.activeSelf, 1500);
                    // The settings screen is closed again whether or not the load finished within
                    // its budget.
                    Click(Find<SettingsSide>().ExitButton);
                    return "loaded " + Avatar.BradazaGuid + " \"" + Avatar.BradazaName + "\"; items: " + Items();
                }
                case "items":
                    return Items();
            }
            // Commands that match no case fall through to this reply.
            return "unknown command " + command;
        }
    }
}
