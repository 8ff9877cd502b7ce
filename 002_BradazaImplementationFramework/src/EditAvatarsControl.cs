/*
 * Resolves the edit-avatar panel interface in Start. On request, it fetches the item GUIDs of one
 * subcategory from BradazaAppManager and passes them, with the subcategory, to the panel's
 * selection menu.
 */
using UnityEngine;
using BradazaImplementationFramework;
using Bradaza;
using static BradazaImplementationFramework.BradazaImplementationEnums;
using Bradaza.Asset;

public class EditAvatarsControl : MonoBehaviour
{
    [Interface(typeof(IEditAvatar))]
    public GameObject EditAvatars_Object;
    private IEditAvatar EditAvatars;

    void Start ()
    {
        if (EditAvatars_Object != null)
        {
            EditAvatars = EditAvatars_Object.GetComponent<IEditAvatar>();
        }

    }

    public void GetAllGuidsInSubCategory(SubCategories type)
    {
        BradazaAppManager.GetItemGUIDSInSubCategory(type, (guids) =>
        {
            EditAvatars.PopulateSelectionItemMenu(type, guids);
        });
    }
}
