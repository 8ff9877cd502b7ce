/*
 * Switches between an Appearance tab and a Wardrobe tab. Each switch flips the active-text markers
 * and shows only the matching grouping. Start sets the Appearance tab as active. Clicking the tab
 * that is already active does nothing; switching tabs also invokes BodyButton's or
 * ClothingButton's click so the new group opens on that subcategory. IsInAppreanceState reports
 * the current tab.
 */
using UnityEngine;
using UnityEngine.UI;

public class CategoryHelper : MonoBehaviour
{
    public Button AppearanceButton;
    public GameObject AppreanceButtonActiveText;
    public GameObject AppearanceGrouping;

    public Button WardrobeMakeupButton;
    public GameObject WardrobeMakeupButtonActiveText;
    public GameObject WardrobeGrouping;

    public static CategoryHelper _instance;
    private bool isInAppearanceState = true;

    public Button BodyButton;
    public Button ClothingButton;

    void Start()
    {
        _instance = this;
        AppearanceButton.onClick.AddListener(AppearanceButtonClicked);
        WardrobeMakeupButton.onClick.AddListener(WardrobeMakeupButtonClicked);
        WardrobeMakeupButtonActiveText.SetActive(false);
        AppreanceButtonActiveText.SetActive(true);
        AppearanceGrouping.SetActive(true);
        WardrobeGrouping.SetActive(false);
    }

    private void AppearanceButtonClicked()
    {
        // This early return keeps the forced BodyButton click from firing again when Appearance is
        // already active.
        if(isInAppearanceState)
        {
            return;
        }
        this.isInAppearanceState = true;
        WardrobeMakeupButtonActiveText.SetActive(false);
        AppreanceButtonActiveText.SetActive(true);

        AppearanceGrouping.SetActive(true);
        WardrobeGrouping.SetActive(false);

        // Invoking onClick runs that button's listeners as if it had been clicked.
        this.BodyButton.onClick.Invoke();
    }

    private void WardrobeMakeupButtonClicked()
    {
        if(!isInAppearanceState)
        {
            return;
        }
        this.isInAppearanceState = false;
        this.WardrobeMakeupButtonActiveText.SetActive(true);
        this.AppreanceButtonActiveText.SetActive(false);

        AppearanceGrouping.SetActive(false);
        WardrobeGrouping.SetActive(true);
        // Opens the wardrobe group on the clothing subcategory.
        this.ClothingButton.onClick.Invoke();
    }

    public bool IsInAppreanceState()
    {
        return this.isInAppearanceState;
    }

}
