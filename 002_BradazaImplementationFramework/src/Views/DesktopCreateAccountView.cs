/*
 * Collects an e-mail, user name and password and hands them on through events, so the account
 * itself is created by whoever listens. SubmitCreateAccount puts up NoClickPanel, and only
 * AccountCreationComplete takes it down again. The result panel's text also serves as the screen's
 * state. The okay handler compares that text with the localized success string to decide whether
 * to close the screen or reopen the form.
 */
using UnityEngine;
using UnityEngine.UI;
using BradazaImplementationFramework;
using static Bradaza.Auth;
using System;

/// <summary>
/// The create-account screen, built like DesktopForgotPasswordView: Submit raises AccountCreated
/// with the typed e-mail, user name and password; AccountCreationComplete shows the result; the
/// okay button after a success (or the leave button) raises AccountCreatedClosed.
/// </summary>
public class DesktopCreateAccountView : ViewBase, ICreateAccount
{
    public Button CreateAccountButton;
    public Button LeaveCreateAccountButton;
    public InputField Email;
    public InputField Username;
    public InputField Password;
    public UNOui_Panel CreateAccountPanel;
    public UNOui_Panel SuccessFailPanel;
    public GameObject NoClickPanel;
    public Button SuccessFailPanel_OkayButton;
    public Text SuccessFailPanel_DisplayText;
    public Text SubTextErrorMessage;

    public event EventHandler AccountCreated;
    public event EventHandler AccountCreatedClosed;

    void Start()
    {
        CreateAccountButton.onClick.AddListener(SubmitCreateAccount);
        LeaveCreateAccountButton.onClick.AddListener(CreateAccountClosedClicked);
        SuccessFailPanel_OkayButton.onClick.AddListener(SuccessFailPanel_OkayClicked);
    }

    void SuccessFailPanel_OkayClicked()
    {
        // Okay clicks do nothing unless the flow is in the CreateAccount state.
        if (StateControl.CurrentAppState == AppStateControl.AppState.CreateAccount)
        {
            if (SubTextErrorMessage != null)
            {
                SubTextErrorMessage.text = string.Empty;
            }

            SuccessFailPanel.PanelOff();

            // After a success the screen closes; after a failure the form is shown again.
            if (SuccessFailPanel_DisplayText.text == AppLocalizationManager.LocalContainer.Success)
            {
                AccountCreatedClosed?.Invoke(this, new EventArgs());
            }
            else
            {
                LeaveCreateAccountButton.gameObject.SetActive(true);
                CreateAccountPanel.PanelOn();
            }
        }
    }

    void CreateAccountClosedClicked()
    {
        // The leave button works only while the form panel's on flag is set. While the result
        // panel is showing, the leave button is also hidden by AccountCreationComplete.
        if (CreateAccountPanel.on)
        {
            LeaveCreateAccountButton.gameObject.SetActive(false);
            AccountCreatedClosed?.Invoke(this, new EventArgs());
        }
    }

    public void SubmitCreateAccount()
    {
        // If any of the three fields is empty, the click does nothing and shows no message. The
        // e-mail and password get no other checks here.
        if (!string.IsNullOrEmpty(Email.text) && !string.IsNullOrEmpty(Username.text) && !string.IsNullOrEmpty(Password.text))
        {
            NoClickPanel.SetActive(true);
            // Listeners must cast the EventArgs to CreateAccountEventArgs to read the typed
            // values.
            AccountCreated?.Invoke(this, new CreateAccountEventArgs { email = Email.text, username = Username.text, password = Password.text });
        }
    }

    public void AccountCreationComplete(AuthError status_code)
    {
        NoClickPanel.SetActive(false);
        LeaveCreateAccountButton.gameObject.SetActive(false);
        CreateAccountPanel.PanelOff();
        SuccessFailPanel.PanelOn();

        if (status_code == AuthError.Success)
        {
            SuccessFailPanel_DisplayText.text = AppLocalizationManager.LocalContainer.Success;
        }
        else
        {
            Debug.Log("Status code from failed account creation: " + status_code);

            // On failure only the password is cleared. The e-mail and user name are still filled
            // in when the okay button reopens the form.
            Password.text = string.Empty;
            SuccessFailPanel_DisplayText.text = AppLocalizationManager.LocalContainer.Error;

            if (SubTextErrorMessage != null)
            {
                // Only EmailInUse gets its own message. Every other failure code shows the
                // unknown-error text.
                switch (status_code)
                {
                    case AuthError.EmailInUse:
                        SubTextErrorMessage.text = AppLocalizationManager.LocalContainer.EmailAddressAlreadyInUse;
                        break;
                    default:
                        SubTextErrorMessage.text = AppLocalizationManager.LocalContainer.UnknownError;
                        break;
                }
            }
        }
    }

    public void ShowPanel()
    {
        LeaveCreateAccountButton.gameObject.SetActive(true);
        CreateAccountPanel.PanelOn();
    }

    public void UnShowPanel()
    {
        // Closing clears all three fields, so the form opens empty the next time. The result panel
        // is also hidden, because the screen may be left while it is showing.
        Email.text = string.Empty;
        Username.text = string.Empty;
        Password.text = string.Empty;

        LeaveCreateAccountButton.gameObject.SetActive(false);
        CreateAccountPanel.PanelOff();
        SuccessFailPanel.PanelOff();
    }
}
