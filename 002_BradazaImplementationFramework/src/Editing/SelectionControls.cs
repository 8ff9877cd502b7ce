using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BradazaImplementationFramework;
using CollapsibleUI;

/// <summary>
/// The mobile layout's selection menu (BradazaImplementationDesktopUIControl, UndoRedoControl): a row
/// of sub-category buttons for a category; a sub-category's items are listed by EditAvatarsControl
/// into the edit view (IEditAvatar.PopulateSelectionItemMenu), whose item buttons dress the avatar.
/// </summary>
public static class MobileUISelectionControl
{
    public enum SelectionType
    {
        Item,
        SubMenuOption
    }

    public static BradazaImplementationEnums.Categories CurrentType;
    public static BradazaImplementationEnums.SubCategories CurrentSubType;
    /// <summary>True when the layout has the share tabs (the Share category) beside the menu.</summary>
    public static bool areShareTabsAvailable;
    /// <summary>The menu being scrolled (items or sub-categories), while a drag lasts.</summary>
    public static SelectionType? Scrolling { get; private set; }

    public static void CreateSelectionSubCategoryAndAddToRect(GameObject subCategoryHolder, GameObject itemHolder, BradazaImplementationEnums.Categories category)
    {
        CurrentType = category;
        SubCategoryButtons.Populate(subCategoryHolder, category, SubCategorySelected);
    }

    static void SubCategorySelected(BradazaImplementationEnums.SubCategories subCategory)
    {
        CurrentSubType = subCategory;
        var editAvatars = Object.FindObjectOfType<EditAvatarsControl>();
        if (editAvatars != null)
        {
            editAvatars.GetAllGuidsInSubCategory(subCategory);
        }
    }

    /// <summary>The random button of the open sub-category (RandomSelection).</summary>
    public static void RandomButtonClicked()
    {
        if (RandomSelection._instance != null)
        {
            RandomSelection._instance.CategoryRandomButton.onClick.Invoke();
        }
    }

    public static void UndoPressed(GameObject itemHolder, GameObject subCategoryHolder)
    {
        UndoRedoControl.DoUndo(itemHolder, subCategoryHolder);
    }

    public static void RedoPressed(GameObject itemHolder, GameObject subCategoryHolder)
    {
        UndoRedoControl.DoRedo(itemHolder, subCategoryHolder);
    }

    public static void ScrollBegan(GameObject scrollContent, SelectionType type)
    {
        Scrolling = type;
    }

    public static void ScrollRectIsBeingDragged(GameObject scrollContent, SelectionType type)
    {
        Scrolling = type;
    }

    public static void ScrollEnded(GameObject scrollContent, GameObject itemHolder, SelectionType type)
    {
        Scrolling = null;
    }

    /// <summary>
    /// Undo/redo on the avatar: takes toRemove off (unless it is "None" or null) and then puts toUse
    /// on (same rule); the item browser's selection follows.
    /// </summary>
    public static void UndoRedoUseSelection(UndoRedoControl.UndoRedoObject toRemove, UndoRedoControl.UndoRedoObject toUse, GameObject itemHolder, GameObject subCategoryHolder)
    {
        System.Action add = () =>
        {
            if (toUse != null && toUse.ID != "None")
            {
                CurrentSubType = toUse.SubCatType;
                BradazaAppManager.AddItemToAvatar(toUse.ID, toUse.SubCatType);
                var panel = Object.FindObjectOfType<SelectionPanelManager>();
                if (panel != null)
                {
                    panel.SetSelectionFromGuid(toUse.ID, true);
                }
            }
        };
        if (toRemove != null && toRemove.ID != "None")
        {
            BradazaAppManager.RemoveItemFromAvatar(toRemove.ID, toRemove.SubCatType, add);
        }
        else
        {
            add();
        }
    }
}

/// <summary>
/// The desktop layout's selection menu: the same sub-category row as the mobile one, with the
/// sub-category's items as cards in RightSideSelectionMenuParent (one button per guid, named by it);
/// a card puts its item on the avatar in place of the sub-category's worn item.
/// </summary>
public static class DesktopUISelectionControl
{
    public enum ItemSelectionCardType
    {
        Unknown,
        Item,
        SubMenuOption
    }

    public static BradazaImplementationEnums.Categories currentCatType;
    public static BradazaImplementationEnums.SubCategories currentSubCatType;
    public static ItemSelectionCardType currentSelectionType;
    public static GameObject BodyButton;
    public static GameObject ShareButton;
    public static GameObject ClothingButton;
    public static GameObject RightSideSelectionMenuParent;

    static readonly Dictionary<string, bool> shownItems = new Dictionary<string, bool>();

    public static void PopulateSelectionSubMenuButtons(GameObject subCategoryHolder, BradazaImplementationEnums.Categories category)
    {
        currentCatType = category;
        currentSelectionType = ItemSelectionCardType.SubMenuOption;
        SubCategoryButtons.Populate(subCategoryHolder, category, ShowItems);
    }

    static void ShowItems(BradazaImplementationEnums.SubCategories subCategory)
    {
        currentSubCatType = subCategory;
        currentSelectionType = ItemSelectionCardType.Item;
        BradazaAppManager.GetItemGUIDSInSubCategory(subCategory, guids =>
        {
            ClearOutItemSelectionList();
            foreach (var pair in guids)
            {
                shownItems[pair.Key] = pair.Value;
                string guid = pair.Key;
                SubCategoryButtons.MakeButton(RightSideSelectionMenuParent.transform, guid, guid, () => ItemClicked(subCategory, guid));
            }
        });
    }

    static void ItemClicked(BradazaImplementationEnums.SubCategories subCategory, string guid)
    {
        if (shownItems.TryGetValue(guid, out var downloaded) && !downloaded && guid != "None")
        {
            BradazaAppManager.AddToDownloadQueue(guid);
            return;
        }
        string previous = BradazaAppManager.CheckIfAvatarHasAnyItemsAlready_NoneReturn(shownItems.Keys.ToList(), subCategory);
        if (previous != "None")
        {
            BradazaAppManager.RemoveItemFromAvatar(previous, subCategory, () => { if (guid != "None") BradazaAppManager.AddItemToAvatar(guid, subCategory); });
        }
        else if (guid != "None")
        {
            BradazaAppManager.AddItemToAvatar(guid, subCategory);
        }
        UndoRedoControl.AddToUndoList(new SelectionItemObject(guid, currentCatType, subCategory));
    }

    public static void ClearOutItemSelectionList()
    {
        shownItems.Clear();
        if (RightSideSelectionMenuParent == null)
        {
            return;
        }
        foreach (Transform child in RightSideSelectionMenuParent.transform)
        {
            Object.Destroy(child.gameObject);
        }
    }

    /// <summary>A random item of the open sub-category.</summary>
    public static void OverallRandomButtonClicked()
    {
        var guids = shownItems.Keys.Where(a => shownItems[a]).ToList();
        if (guids.Count > 0)
        {
            ItemClicked(currentSubCatType, guids[Random.Range(0, guids.Count)]);
        }
    }

    public static void UndoClicked()
    {
        UndoRedoControl.DoUndo(RightSideSelectionMenuParent, null);
    }

    public static void RedoClicked()
    {
        UndoRedoControl.DoRedo(RightSideSelectionMenuParent, null);
    }

    /// <summary>A card whose item finished downloading can now be put on.</summary>
    public static void ItemDoneDownloading(string guid)
    {
        if (shownItems.ContainsKey(guid))
        {
            shownItems[guid] = true;
        }
    }
}

/// <summary>The sub-category row both selection menus build.</summary>
static class SubCategoryButtons
{
    public static void Populate(GameObject holder, BradazaImplementationEnums.Categories category, System.Action<BradazaImplementationEnums.SubCategories> clicked)
    {
        foreach (Transform child in holder.transform)
        {
            Object.Destroy(child.gameObject);
        }
        foreach (var subCategory in BradazaImplementationEnums.GetSubCategoryListFromCategory(category))
        {
            var sub = subCategory;
            MakeButton(holder.transform, sub.ToString(), BradazaImplementationEnums.GetSubCategoryName(sub), () => clicked(sub));
        }
    }

    public static Button MakeButton(Transform parent, string name, string label, UnityEngine.Events.UnityAction clicked)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
        go.transform.SetParent(parent, false);
        var text = new GameObject("Text", typeof(RectTransform), typeof(Text));
        text.transform.SetParent(go.transform, false);
        text.GetComponent<Text>().text = label;
        var button = go.GetComponent<Button>();
        button.onClick.AddListener(clicked);
        return button;
    }
}
