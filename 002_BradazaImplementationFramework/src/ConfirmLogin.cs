/*
 * Shows a login prompt and reports the choice through a one-shot callback: Setup opens the panel
 * and stores it, Login passes true and Cancel passes false.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmLogin : MonoBehaviour
{
    public GameObject MainPanel;
    public Button Login;
    public Button Cancel;
    public TextMeshProUGUI TitleText;

    private Action<bool> resultAction;

    /// <summary>
    /// Listeners are added once here, so Setup can be called many times without stacking click
    /// handlers.
    /// </summary>
    void Start()
    {
        Login.onClick.AddListener(OkayButtonClicked);
        Cancel.onClick.AddListener(CancelButtonClicked);

    }

    public void Setup(Action<bool> result)
    {
        MainPanel.SetActive(true);

        this.resultAction = result;

        TitleText.text = "Please login to your VRChat account to make the purchase.";
    }

    public void Close()
    {
        resultAction = null;
        MainPanel.SetActive(false);
    }

    private void OkayButtonClicked()
    {
        if (resultAction != null)
        {
            resultAction(true);
        }

        // Clearing the callback in Close means a later click on a closed panel invokes nothing.
        Close();
    }

    private void CancelButtonClicked()
    {
        if (resultAction != null)
        {
            resultAction(false);
        }

        Close();
    }
}
