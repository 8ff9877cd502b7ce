/*
 * Builds a grid of avatar tiles, four per row, inside a scroll view from the user's saved avatars,
 * optionally filtered by gender, and wires each tile's edit and delete buttons. All state is
 * static: avatarItemLookup keeps the built items so DeleteAllAndUnsubscribeButtons can unhook
 * listeners and destroy the tiles, while ScrollViewHolder and currentFilter let
 * ConfirmDeleteAvatar rebuild the grid later. An edit click passes a per-button time guard, tears
 * the grid down and downloads the avatar's assets before opening it for editing. A delete click
 * only remembers the id and shows a dialog, so DelButtonSelected must run before
 * ConfirmDeleteAvatar.
 */
using Bradaza;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BradazaImplementationFramework
{
    public class MyAvatarsControl : MonoBehaviour
    {
        public enum MyAvatarsFilterType
        {
            All,
            Male,
            Female
        }

        public enum CompileType
        {
            Desktop,
            Mobile,
            HTC,
            Ornaments_Art
        }

        /// <summary>
        /// ConfirmDeleteAvatar reads this when rebuilding the grid; this class never assigns it.
        /// </summary>
        public static MyAvatarsFilterType currentFilter = MyAvatarsFilterType.All;

        public delegate void EditAvatarSelected(string id);
        public delegate void DupAvatarSelected(string id);
        public delegate void DelAvatarSelected(string id);

        /// <summary>
        /// Keyed by avatar id; a repeated id overwrites the earlier entry. Filled by SetUpMyAvatars
        /// and emptied by DeleteAllAndUnsubscribeButtons.
        /// </summary>
        private static Dictionary<string, MyAvatarItem> avatarItemLookup = new Dictionary<string, MyAvatarItem>();

        public static event EditAvatarSelected OnEditAvatarSelected;
        public static event DupAvatarSelected OnDupAvatarSelected;
        public static event DelAvatarSelected OnDelAvatarSelected;

        /// <summary>
        /// Returns items in the key order of the sorted dictionary, with only Image, ID and Name
        /// filled; buttons and Parent are set later by SetUpMyAvatars. Gender is compared as the
        /// exact strings "Male" and "Female", so an avatar with any other gender value appears only
        /// under All.
        /// </summary>
        private static List<MyAvatarItem> GetMyAvatarItems(MyAvatarsFilterType filter = MyAvatarsFilterType.All)
        {
            List<MyAvatarItem> myAvItemList = new List<MyAvatarItem>();

            // Get all Made Avatars
            SortedDictionary<string, CatalogEntry> userAvatars = BradazaAppManager.GetUserAvatars();

            foreach (KeyValuePair<string, CatalogEntry> kvp in userAvatars)
            {
                // Need to filter the avatars if we choose to filter them
                if (filter != MyAvatarsFilterType.All)
                {
                    // Gender is only looked up when a filter other than All is active.
                    string avatarGender = BradazaAppManager.GetGenderOfAvatarInfo(kvp.Value);

                    if (filter == MyAvatarsFilterType.Male && avatarGender != "Male")
                    {
                        continue;
                    }
                    else if(filter == MyAvatarsFilterType.Female && avatarGender != "Female")
                    {
                        continue;
                    }
                }
                
                // We set up a simple item to generate UI
                MyAvatarItem item = new MyAvatarItem();

                // A missing thumbnail leaves Image null, so the tile later shows no sprite.
                if (kvp.Value.Thumbnail != null)
                {
                    // The sprite covers the whole texture, with a centred pivot and 100 pixels per
                    // unit.
                    item.Image = Sprite.Create(
                        kvp.Value.Thumbnail
                        , new Rect(0f, 0f, kvp.Value.Thumbnail.width, kvp.Value.Thumbnail.height)
                        , new Vector2(0.5f, 0.5f)
                        , 100f);
                }

                item.ID = kvp.Key;
                item.Name = kvp.Value.Name;

                myAvItemList.Add(item);
            }

            return myAvItemList;
        }

        

        /// <summary>
        /// Lays tiles out by hand with anchoredPosition rather than a layout group, then sets the
        /// holder's height to fit the rows. The item list must come from GetMyAvatarItems, and the
        /// prefab must contain children named "Edit_Button_Button", "Name" and "DeleteButton", each
        /// carrying a ButtonTouchControl where used below. compileType is accepted but not read
        /// here.
        /// </summary>
        public static void SetUpMyAvatars(GameObject scrollViewHolder, MyAvatarsFilterType filterType = MyAvatarsFilterType.All, CompileType compileType = CompileType.Mobile)
        {
            // Stored so ConfirmDeleteAvatar can rebuild into the same holder.
            ScrollViewHolder = scrollViewHolder;
            RectTransform rectTrans = scrollViewHolder.GetComponent<RectTransform>();
            

            float canvasWidth = rectTrans.GetComponentInParent<Canvas>().GetComponent<RectTransform>().sizeDelta.x;
            // The sizeDelta.x values of the holder's parent and grandparent are added to the
            // canvas width.
            canvasWidth += rectTrans.parent.parent.GetComponent<RectTransform>().sizeDelta.x + rectTrans.parent.GetComponent<RectTransform>().sizeDelta.x;

            UnityEngine.Debug.Log("___________________________________Canvas width: " + canvasWidth);

            // Left margin that centres four tiles: for a width of 1600 and a tile width of 300,
            // (1600 - 1200) / 2 gives 200 on each side.
            float remainingWidth = (canvasWidth - (BradazaImplementationDesktopUIControl.uiControl.MyAvatarsPrefab.GetComponent<RectTransform>().sizeDelta.x * 4f)) / 2;

            // x moves right by one tile width per item, and y moves down by one tile height after
            // every fourth item.
            float startX = remainingWidth;
            float startY = 0;

            UnityEngine.Debug.Log("___________________________________Canvas width remaining: " + remainingWidth);

            int itemCounter = 0;

            List<MyAvatarItem> myAvItemList = GetMyAvatarItems(filterType);

            for (int i = 0; i < myAvItemList.Count; i++)
            {
                // Copied into a local so each click lambda captures this tile's id and not the
                // shared loop variable i.
                string thisId = myAvItemList[i].ID;

                // Each tile is created as a child of the scroll view holder.
                GameObject instance = Instantiate(BradazaImplementationDesktopUIControl.uiControl.MyAvatarsPrefab, scrollViewHolder.transform);
                myAvItemList[i].Parent = instance;

                RectTransform rectT = instance.GetComponent<RectTransform>();

                // Set the position of the prefab instance
                if (rectT == null)
                {
                    rectT = instance.AddComponent<RectTransform>();
                }
                
                    
                // For 300x400 tiles and a margin of 200, the fifth item lands at (200, -400), the
                // first slot of the second row.
                rectT.anchoredPosition = new Vector2(startX, startY);
                
                
                itemCounter++;
                startX += BradazaImplementationDesktopUIControl.uiControl.MyAvatarsPrefab.GetComponent<RectTransform>().sizeDelta.x;

                // Row break: x returns to the margin and y drops one tile height.
                if (itemCounter % 4 == 0)
                {
                    startX = remainingWidth;
                    startY -= BradazaImplementationDesktopUIControl.uiControl.MyAvatarsPrefab.GetComponent<RectTransform>().sizeDelta.y;
                }

                // FirstOrDefault matches the exact child name; the lines that follow assume it was
                // found.
                var EditButtonRect = (from a in instance.GetComponentsInChildren<RectTransform>()
                                      where a.name == "Edit_Button_Button"
                                      select a).FirstOrDefault();


                // Pins the edit button to the top centre of the tile at 256x256, scaled by 1.5 to
                // an effective 384x384.
                EditButtonRect.anchorMin = new Vector2(0.5f, 1.0f);
                EditButtonRect.anchorMax = new Vector2(0.5f, 1.0f);
                EditButtonRect.pivot = new Vector2(0.5f, 1.0f);
                EditButtonRect.sizeDelta = new Vector2(256, 256);
                EditButtonRect.anchoredPosition = Vector2.zero;
                EditButtonRect.localScale = new Vector3(1.5f, 1.5f, 1.5f);

                Button EditButton = EditButtonRect.gameObject.GetComponent<Button>();
                Image OutlineEditImage = EditButtonRect.GetComponent<Image>();

                Text NameText = (from a in instance.GetComponentsInChildren<RectTransform>()
                                 where a.name == "Name"
                                 select a).FirstOrDefault().GetComponent<Text>();
                Button DelButton = (from a in instance.GetComponentsInChildren<RectTransform>()
                                    where a.name == "DeleteButton"
                                    select a).FirstOrDefault().GetComponent<Button>();

                NameText.text = myAvItemList[i].Name;

                // Click opens the avatar in editor
                EditButton.onClick.AddListener(() => PreventDoubleClicks(EditButton.GetInstanceID(), () => EditButtonSelected(thisId), 1000f));

                // The hover handlers are static methods, which lets DeleteAllAndUnsubscribeButtons
                // remove them again with -=.
                ButtonTouchControl TouchControlEditButton = EditButton.gameObject.GetComponent<ButtonTouchControl>();
                TouchControlEditButton.OnHoverStarted += TouchControl_OnHoverStarted;
                TouchControlEditButton.OnHoverEnded += TouchControl_OnHoverEnded;

                //SHow the image in the button
                OutlineEditImage.sprite = myAvItemList[i].Image;

                // Store the item
                myAvItemList[i].EditButton = EditButton;

                // Click deletes the avatar
                DelButton.onClick.AddListener(() => DelButtonSelected(thisId));

                ButtonTouchControl TouchControlDeleteButton = DelButton.gameObject.GetComponent<ButtonTouchControl>();

                TouchControlDeleteButton.OnHoverStarted += TouchControl_OnHoverStarted;
                TouchControlDeleteButton.OnHoverEnded += TouchControl_OnHoverEnded;


                // Store the item
                myAvItemList[i].DeleteButton = DelButton;

                // Only items registered here are unhooked and destroyed later.
                avatarItemLookup[thisId] = myAvItemList[i];

                EditButton.interactable = true;

            }


            // Reverse the display order
            if (myAvItemList.Count > 0)
            {
                // Positions were already set explicitly, so this only reverses the children's
                // hierarchy order. For A, B, C, the loop gives C index 0, B 1 and A 2.
                List<MyAvatarItem> itemsReversed = new List<MyAvatarItem>();
                int cnt = myAvItemList.Count;
                // Post-decrement means the body sees cnt - 1 down to 0.
                while (cnt-- > 0)
                {
                    itemsReversed.Add(myAvItemList[cnt]);
                }

                for (int i = 0; i < itemsReversed.Count; i++)
                {
                    itemsReversed[i].Parent.transform.SetSiblingIndex(i);
                }

                itemsReversed.Clear();
            }



            // Resize rect height
            float rectHeight = 0f;
            // With 8 items startY is -2h, so the height is 2h; with 9 items the partial third row
            // adds h, giving 3h; with none the height is 0.
            if (itemCounter % 4 == 0)
            {
                rectHeight = Mathf.Abs(startY);
            }
            else
            {
                rectHeight = Mathf.Abs(startY) + BradazaImplementationDesktopUIControl.uiControl.MyAvatarsPrefab.GetComponent<RectTransform>().sizeDelta.y;
            }

            rectTrans.sizeDelta = new Vector2(rectTrans.sizeDelta.x, rectHeight);

            // Lifts the input-blocking panel that EditButtonSelected and ConfirmDeleteAvatar
            // raise, so a rebuild ends with input enabled.
            BradazaImplementationDesktopUIControl.uiControl.ToggleNoClickPanel(false);
        }

        /// <summary>
        /// Buttons whose name contains "edit" (any case) scale their parent, others scale
        /// themselves, tweening back to 1.0 over 0.15 s with DOTween.
        /// </summary>
        private static void TouchControl_OnHoverEnded(Button btn)
        {
            if (btn.name.ToLower().Contains("edit"))
            {
                btn.transform.parent.DOScale(1.0f, 0.15f);
            }
            else
            {
                btn.transform.DOScale(1.0f, 0.15f);
            }
        }

        /// <summary>
        /// Mirrors TouchControl_OnHoverEnded, growing the same target to 1.1 over 0.15 s.
        /// </summary>
        private static void TouchControl_OnHoverStarted(Button btn)
        {
            if (btn.name.ToLower().Contains("edit"))
            {
                btn.transform.parent.DOScale(1.1f, 0.15f);
            }
            else
            {
                btn.transform.DOScale(1.1f, 0.15f);
            }
        }

        /// <summary>
        /// Undoes everything SetUpMyAvatars attached to each registered tile, then destroys the
        /// tile. Unity's Destroy completes only after the current frame, so Done is handed to
        /// WaitControl.WaitAFrame instead of being called directly. A null Done skips the callback.
        /// </summary>
        public static void DeleteAllAndUnsubscribeButtons(Action Done = null)
        {
            foreach (KeyValuePair<string, MyAvatarItem> kvp in avatarItemLookup)
            {
                kvp.Value.EditButton.onClick.RemoveAllListeners();
                ButtonTouchControl TouchControlEditButton = kvp.Value.EditButton.gameObject.GetComponent<ButtonTouchControl>();
                TouchControlEditButton.OnHoverStarted -= TouchControl_OnHoverStarted;
                TouchControlEditButton.OnHoverEnded -= TouchControl_OnHoverEnded;

                kvp.Value.DeleteButton.onClick.RemoveAllListeners();

                ButtonTouchControl TouchControlDeleteButton = kvp.Value.DeleteButton.gameObject.GetComponent<ButtonTouchControl>();
                TouchControlDeleteButton.OnHoverStarted -= TouchControl_OnHoverStarted;
                TouchControlDeleteButton.OnHoverEnded -= TouchControl_OnHoverEnded;

                Destroy(kvp.Value.Parent);
            }


            // Cleared after the loop because a dictionary cannot be changed while it is being
            // enumerated.
            avatarItemLookup.Clear();

            if (Done != null)
            {
                WaitControl.WaitAFrame(() => { Done(); });
            }
        }

        // Double click protection
        private static Dictionary<int, Stopwatch> doubleClickTimers = new Dictionary<int, Stopwatch>();
        /// <summary>
        /// Used when a caller passes a negative timeout; the edit button passes 1000 instead.
        /// </summary>
        private static float doubleClickTimeout = 250f;
        private delegate void PreventDoubleClicksAction();
        /// <summary>
        /// Keeps one stopwatch per button instance id. The first click passes and starts it, and a
        /// later click passes only once the timeout has elapsed. With a 1000 ms timeout, clicks at
        /// 0, 600 and 1200 ms run, are blocked and run; the blocked click does not restart the
        /// timer.
        /// </summary>
        private static bool PreventDoubleClicks(int buttonId, PreventDoubleClicksAction callback, float timeout = -1f)
        {
            // Set up
            Stopwatch stopwatch;
            if (!doubleClickTimers.TryGetValue(buttonId, out stopwatch))
            {
                stopwatch = new Stopwatch();
                doubleClickTimers[buttonId] = stopwatch;
            }

            // Process
            float elapsedMs = stopwatch.ElapsedMilliseconds;
            if (timeout < 0)
            {
                timeout = doubleClickTimeout;
            }

            if (stopwatch.IsRunning && elapsedMs < timeout)
            {
                UnityEngine.Debug.Log("Prevented: " + elapsedMs);
                return false;
            }

            stopwatch.Reset();
            stopwatch.Start();

            callback();
            return true;
        }

        /// <summary>
        /// Set by SetUpMyAvatars and reused by ConfirmDeleteAvatar.
        /// </summary>
        private static GameObject ScrollViewHolder;
        /// <summary>
        /// Set by DelButtonSelected and read by ConfirmDeleteAvatar.
        /// </summary>
        private static string deleteID;
        /// <summary>
        /// Blocks input, removes the grid, then downloads the avatar's assets. Each progress report
        /// updates the download UI, and the avatar opens for editing only when the second argument
        /// reports completion. The grid is not rebuilt here.
        /// </summary>
        private static void EditButtonSelected(string id)
        {
            BradazaImplementationDesktopUIControl.uiControl.ToggleNoClickPanel(true);

            DeleteAllAndUnsubscribeButtons();
            BradazaImplementationDesktopUIControl.uiControl.UpdateAvatarDownloadUI(0f, true);

            UnityEngine.Debug.Log("Edit button selected on avatar: " + id);

            BradazaAppManager.DownloadAllAssetsForAvatar(id, (args1, args2) =>
            {
                BradazaImplementationDesktopUIControl.uiControl.UpdateAvatarDownloadUI(args1, true);
                if (args2)
                {
                    BradazaAppManager.EditAvatar(id);
                }
            });
        }

        /// <summary>
        /// Deletes the avatar whose id was stored by the last DelButtonSelected call, then rebuilds
        /// the grid into the stored holder with currentFilter once the old tiles are gone.
        /// </summary>
        public static void ConfirmDeleteAvatar()
        {
            BradazaImplementationDesktopUIControl.uiControl.ToggleNoClickPanel(true);

            UnityEngine.Debug.Log("Delete button selected on avatar: " + deleteID);
            BradazaAppManager.DeleteAvatar(deleteID);

            DeleteAllAndUnsubscribeButtons(() =>
            {
                SetUpMyAvatars(ScrollViewHolder, currentFilter, BradazaImplementationDesktopUIControl.uiControl.compileType);
            });
        }

        /// <summary>
        /// Does not delete anything: it stores the id and shows the confirmation dialog with the
        /// avatar's name.
        /// </summary>
        private static void DelButtonSelected(string id)
        {
            deleteID = id;

            BradazaImplementationDesktopUIControl.uiControl.ShowDeleteDialog(BradazaAppManager.GetAvatarName(deleteID));
        }
    }
}
