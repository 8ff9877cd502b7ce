using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;
using BradazaImplementationFramework;
using CollapsibleUI;

/// <summary>
/// The edit screen of the mobile/VRChat flow (IEditAvatar). Its item menu holds one button per guid
/// of the shown sub-category, named by the guid; clicking one puts that item on the avatar (a pose,
/// for the pose list). LoadingIcon is shown by BaseFigure while an avatar loads.
/// </summary>
public class MobileEditAvatarView : ViewBase, IEditAvatar
{
    public UNOui_Panel EditAvatarPanel;
    public UNOui_Animate LoadingIcon;

    public Transform SelectionItemParent;
    public Button SelectionItemPrefab;

    // The post-processing that the quality setting turns on and off; the main camera's when unset.
    public PostProcessLayer PostProcessing;

    public BradazaImplementationEnums.SubCategories CurrentSubCategory { get; private set; }
    public string SelectedItemGuid { get; private set; }

    List<Button> selectionItems = new List<Button>();

    public void ShowPanel()
    {
        EditAvatarPanel.PanelOn();
    }

    public void UnShowPanel()
    {
        EditAvatarPanel.PanelOff();
    }

    /// <summary>
    /// Replaces the item menu with the given guids, in their order, and hands the buttons to the
    /// random button.
    /// </summary>
    public void PopulateSelectionItemMenu(BradazaImplementationEnums.SubCategories subCategory, Dictionary<string, bool> guids)
    {
        foreach (var old in selectionItems)
        {
            Destroy(old.gameObject);
        }
        selectionItems.Clear();

        CurrentSubCategory = subCategory;
        SelectedItemGuid = null;

        foreach (var guid in guids.Keys)
        {
            Button item = Instantiate(SelectionItemPrefab, SelectionItemParent);
            item.name = guid;
            item.onClick.AddListener(() => SelectionItemClicked(item, false, false));
            selectionItems.Add(item);
        }

        if (RandomSelection._instance != null)
        {
            RandomSelection._instance.UpdateCategoryRandomButton(subCategory, selectionItems);
        }
    }

    /// <summary>
    /// Shows the pose list (the picture mode's poses) in the item menu.
    /// </summary>
    public void PoseSelected()
    {
        var poses = BradazaImplementationEnums.SubCategories.Pose_Animation;
        BradazaAppManager.GetItemGUIDSInSubCategory(poses, (guids) =>
        {
            PopulateSelectionItemMenu(poses, guids);
        });
    }

    /// <summary>
    /// Puts the item of the clicked button on the avatar, replacing the menu's previous pick. A
    /// click on the item already picked does nothing unless reapply is set.
    /// </summary>
    public void SelectionItemClicked(Button item, bool isRandom, bool reapply)
    {
        string guid = item.name;
        if (guid == SelectedItemGuid && !reapply)
        {
            return;
        }

        if (isRandom)
        {
            Debug.Log("Random pick: " + guid);
        }

        if (CurrentSubCategory == BradazaImplementationEnums.SubCategories.Pose_Animation)
        {
            PoseHelper.poseHelperInstance.ApplyPose(guid);
        }
        else
        {
            FigureCheck._instance.UpdateFigureWithItem(guid, SelectedItemGuid);
        }
        SelectedItemGuid = guid;
    }

    /// <summary>
    /// Mode 1 turns post-processing on, 0 off.
    /// </summary>
    public void SetPostProcessingMode(int mode)
    {
        if (PostProcessing == null && Camera.main != null)
        {
            PostProcessing = Camera.main.GetComponent<PostProcessLayer>();
        }
        if (PostProcessing != null)
        {
            PostProcessing.enabled = mode > 0;
        }
    }
}
