/*
 * Shows two dismissible notices and keeps the camera controller off while either one is open. The
 * start notice opens a few frames after the app enters the EditAvatar state. The premium notice
 * opens when an item is picked by hand and BaseFigure reports it as premium. Start wires up the
 * buttons and events, then loads any stored "don't show again" choice from PlayerPrefs. Each okay
 * handler can write that choice back before it hides its panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CollapsibleUI;

public class BetaPopup : MonoBehaviour
{
    public GameObject StartPopupPanel;
    public Button OkayStartupButton;
    public Toggle StartupDontShowAgain;

    public GameObject PremiumPopupPanel;
    public Button OkayPremiumButton;
    public Toggle PremiumDontShowAgain;

    public SelectionPanelManager SelectionManager;
    public CameraController cameraController;

    private const string SHOULD_SHOW_START_POPUP_KEY = "shouldshowstartpopup";
    private const string SHOULD_SHOW_PREMIUM_POPUP_KEY = "shouldshowpremiumpopup";

    /// <summary>
    /// These inspector defaults are replaced in Start only when a key is already stored. The
    /// handlers only ever store 0, so a stored key always means the notice stays hidden.
    /// </summary>
    public bool ShouldShowStartPopup = true;
    public bool ShouldShowPremiumPopup = true;

    void Start()
    {
        OkayStartupButton.onClick.AddListener(StartOkayButtonClicked);
        OkayPremiumButton.onClick.AddListener(PremiumOkayButtonClicked);

        SelectionManager.OnItemSelected += ItemSelected;

        if (PlayerPrefs.HasKey(SHOULD_SHOW_START_POPUP_KEY))
        {
            // Convert.ToBoolean maps 0 to false and any other int to true.
            ShouldShowStartPopup = Convert.ToBoolean(PlayerPrefs.GetInt(SHOULD_SHOW_START_POPUP_KEY));
        }
        if (PlayerPrefs.HasKey(SHOULD_SHOW_PREMIUM_POPUP_KEY))
        {
            ShouldShowPremiumPopup = Convert.ToBoolean(PlayerPrefs.GetInt(SHOULD_SHOW_PREMIUM_POPUP_KEY));
        }

        AppStateControl.OnAppStateChanged += AppStateChanged;
    }

    private void AppStateChanged(AppStateControl.AppState currentState, AppStateControl.AppState previousState)
    {
        if (currentState == AppStateControl.AppState.EditAvatar)
        {
            // A state change to anything other than EditAvatar is ignored. Entering EditAvatar
            // again starts the delayed check again.
            StartCoroutine(WaitAFrame());
        }
    }

    /// <summary>
    /// Waits three end-of-frame yields before it checks the flag, so the start notice opens a few
    /// frames after the state change. A flag cleared during that wait is still honoured.
    /// </summary>
    private IEnumerator WaitAFrame()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if (ShouldShowStartPopup)
        {
            ShowStartPopup();
        }
    }

    /// <summary>
    /// The camera controller is turned back on only by the matching okay handler.
    /// </summary>
    public void ShowStartPopup()
    {
        StartPopupPanel.SetActive(true);
        cameraController.isEnabled = false;
    }

    public void ShowPremiumPopup()
    {
        PremiumPopupPanel.SetActive(true);
        cameraController.isEnabled = false;
    }

    private void ItemSelected(bool isManual, string id)
    {
        // The premium notice comes up when the user picks a premium item, until turned off.
        if (isManual && ShouldShowPremiumPopup && BaseFigure._instance.IsItemPremium(id))
            ShowPremiumPopup();
    }

    private void StartOkayButtonClicked()
    {
        // The toggle is read only when the notice is dismissed. Leaving it unchecked stores
        // nothing, so the notice comes back on the next EditAvatar entry.
        if (StartupDontShowAgain.isOn)
        {
            PlayerPrefs.SetInt(SHOULD_SHOW_START_POPUP_KEY, 0);
            // Saves to disk right away, rather than leaving the write until PlayerPrefs is next
            // saved.
            PlayerPrefs.Save();
            ShouldShowStartPopup = false;
        }

        StartPopupPanel.SetActive(false);
        cameraController.isEnabled = true;
    }

    private void PremiumOkayButtonClicked()
    {
        if (PremiumDontShowAgain.isOn)
        {
            PlayerPrefs.SetInt(SHOULD_SHOW_PREMIUM_POPUP_KEY, 0);
            PlayerPrefs.Save();
            ShouldShowPremiumPopup = false;
        }

        PremiumPopupPanel.SetActive(false);
        cameraController.isEnabled = true;
    }
}
