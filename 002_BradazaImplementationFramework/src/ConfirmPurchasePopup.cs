/*
 * Shows a panel with caller-supplied text, reports the choice to the caller's callback (true for
 * okay, false for cancel), then hides the panel.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmPurchasePopup : MonoBehaviour
{
    [Header("Components")]
    public GameObject MainPanel;
    public Button OkayButton;
    public Button CancelButton;
    public TextMeshProUGUI ConfirmText;
    public TextMeshProUGUI ConfirmButtonText;

    /// <summary>
    /// Each Setup call replaces this, and closing never clears it.
    /// </summary>
    private Action<bool> resultAction;

    private void Start()
    {
        // Listeners are wired once here, so repeated Setup calls don't stack handlers.
        OkayButton.onClick.AddListener(OkayButtonClicked);
        CancelButton.onClick.AddListener(CancelButtonClicked);
    }

    public void Setup(string text, string buttonText, Action<bool> result)
    {
        MainPanel.SetActive(true);
        resultAction = result;
        ConfirmText.text = text;
        ConfirmButtonText.text = buttonText;
    }

    private void Close()
    {
        MainPanel.SetActive(false);
    }

    private void OkayButtonClicked()
    {
        if (resultAction != null)
        {
            resultAction.Invoke(true);
        }

        // The callback runs before the panel hides.
        Close();
    }

    private void CancelButtonClicked()
    {
        if (resultAction != null)
        {
            resultAction.Invoke(false);
        }

        Close();
    }
}
