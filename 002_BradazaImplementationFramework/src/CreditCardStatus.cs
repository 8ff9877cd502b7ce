/*
 * Shows a modal status message with one button and runs a completion callback when the user
 * dismisses it. Setup fills in the texts and opens the panel, the button invokes the callback and
 * then hides, and TurnOff hides without invoking it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Payment status
/// </summary>
public class CreditCardStatus : MonoBehaviour
{
    public TextMeshProUGUI MainStatus;
    public TextMeshProUGUI SubText;
    public Button OkayButton;
    public GameObject MainPanel;
    public GameObject MainPanelBackground;
    public TextMeshProUGUI ButtonText;

    private Action AllDone;
    private Color mainStatusStartColor;

    void Start()
    {
        OkayButton.onClick.AddListener(OkayButtonClicked);

        mainStatusStartColor = MainStatus.color;

        // The panel stays hidden until a caller uses Setup.
        MainPanel.SetActive(false);
    }

    public void Setup(bool isError, string mainText, string subText, string buttonText, Action done)
    {
        ButtonText.text = buttonText;
        AllDone = done;
        MainStatus.text = mainText;
        SubText.text = subText;
        MainPanel.gameObject.SetActive(true);
    }

    public void TurnOff()
    {
        AllDone = null;
        MainPanel.gameObject.SetActive(false);
    }

    void OkayButtonClicked()
    {
        if (AllDone != null)
        {
            AllDone();
        }
        // The callback is cleared after running, so it fires at most once per Setup.
        AllDone = null;
        MainPanel.gameObject.SetActive(false);
    }

    void Update()
    {
        
    }
}
