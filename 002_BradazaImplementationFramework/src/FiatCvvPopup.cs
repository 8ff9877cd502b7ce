/*
 * Asks for a card's CVV and hands the typed code to a one-shot callback. Setup stores the callback
 * and shows the panel. Okay calls it with true and the code, and Exit calls it with false and
 * null. The callback is cleared on each outcome, so one Setup yields at most one call.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FiatCvvPopup : MonoBehaviour
{
    public TextMeshProUGUI SubText;
    public TMP_InputField CVVInput;
    public Button OkayButton;
    public Button ExitButton;
    /// <summary>
    /// Only one pending callback; a second Setup replaces the first without calling it.
    /// </summary>
    private Action<bool, string> AllDone;
    public GameObject MainPanel;

    void Start()
    {
        CVVInput.onValueChanged.AddListener(ValueChanged);
        OkayButton.onClick.AddListener(OkayButtonClicked);
        ExitButton.onClick.AddListener(ExitButtonClicked);
        MainPanel.SetActive(false);
    }

    private void ExitButtonClicked()
    {
        if (AllDone != null)
        {
            AllDone(false, null);
        }
        AllDone = null;
        MainPanel.gameObject.SetActive(false);
        CVVInput.text = string.Empty;
    }

    public void Setup(string last4, Action<bool, string> done)
    {
        AllDone = done;
        CVVInput.text = string.Empty;
        SubText.text = "Please enter your cvv code for your card ending in " + last4 + " to complete your purchase";
        MainPanel.gameObject.SetActive(true);
    }

    private void ValueChanged(string text)
    {
        // Okay is enabled for any non-empty text; the digits are not checked.
        if (string.IsNullOrEmpty(text))
        {
            OkayButton.interactable = false;
        }
        else
        {
            OkayButton.interactable = true;
        }
    }

    private void OkayButtonClicked()
    {
        // The callback and code are captured and cleared before the panel resets, so a callback
        // that calls Setup again keeps its new callback.
        Action<bool, string> done = AllDone;
        string code = CVVInput.text;
        AllDone = null;
        MainPanel.gameObject.SetActive(false);
        CVVInput.text = string.Empty;
        if (done != null)
        {
            done(true, code);
        }
    }

}
