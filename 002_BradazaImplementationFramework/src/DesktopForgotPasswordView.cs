using UnityEngine;
using UnityEngine.UI;
using BradazaImplementationFramework;
using static Bradaza.Auth;
#if MORPH_EXPERIENCES
using MorphExperiences;
#endif
using System;
using UnityEngine.EventSystems;

public class DesktopForgotPasswordView : ViewBase, IForgotPassword 
{
    public Button ForgotPasswordButton;
    public Button LeaveForgotPasswordButton;
    public InputField Email;
    public UNOui_Panel ForgotPasswordPanel;
    public UNOui_Panel SuccessFailPanel;
    public GameObject NoClickPanel;
    public Button SuccessFailPanel_OkayButton;
    public Text SuccessFailPanel_DisplayText;
    public Text SubTextErrorMessage;

    protected EventSystem system;

    public event EventHandler PasswordForgotten;
    public event EventHandler ForgotPasswordClosed;

    // Use this for initialization
    protected virtual void Start()
    {
        system = EventSystem.current;
        // These handlers are private, so no inspector listener can reach them: the view joins them itself.
        LeaveForgotPasswordButton.onClick.AddListener(ForgotPasswordClosedClicked);
        SuccessFailPanel_OkayButton.onClick.AddListener(SuccessFailPanel_OkayClicked);
    }

    void SuccessFailPanel_OkayClicked()
    {
        if (StateControl.CurrentAppState == AppStateControl.AppState.ForgotPassword)
        {
            if (SubTextErrorMessage != null)
            {
                SubTextErrorMessage.text = string.Empty;
            }

            if (SuccessFailPanel_DisplayText.text == AppLocalizationManager.LocalContainer.Success)
            {
                SuccessFailPanel.PanelOff();
                StateControl.CurrentAppState = AppStateControl.AppState.Login;
            }
            else
            {
                LeaveForgotPasswordButton.gameObject.SetActive(true);
                ForgotPasswordPanel.PanelOn();
            }
        }
    }

    void OnDestroy()
    {
    }

    void ForgotPasswordClosedClicked()
    {
        if (ForgotPasswordPanel.on)
        {
            LeaveForgotPasswordButton.gameObject.SetActive(false);

            if (ForgotPasswordClosed != null)
            {
                ForgotPasswordClosed(this, new EventArgs());
            }
        }
    }

    public void ForgotPasswordComplete(AuthError status_code)
    {
        NoClickPanel.SetActive(false);

        LeaveForgotPasswordButton.gameObject.SetActive(false);

        SuccessFailPanel.PanelOn();

        if (status_code == AuthError.Success)
        {
            SuccessFailPanel_DisplayText.text = AppLocalizationManager.LocalContainer.Success;
        }
        else
        {
            Debug.Log("Status code from failed forgot password request: " + status_code);

            SuccessFailPanel_DisplayText.text = AppLocalizationManager.LocalContainer.Error;

            if (SubTextErrorMessage != null)
            {
                switch (status_code)
                {
                    case AuthError.EmailNotRegistered:
                        SubTextErrorMessage.text = AppLocalizationManager.LocalContainer.EmailNotRegistered;
                        break;
                    default:
                        SubTextErrorMessage.text = AppLocalizationManager.LocalContainer.UnknownError;
                        break;
                }
            }
        }
    }

    public void SendForgotPasswordEmail()
    {
        string forgotemail = Email.text;

        if (!string.IsNullOrEmpty(forgotemail))
        {
            NoClickPanel.SetActive(true);

            if (PasswordForgotten != null)
            {
                PasswordForgotten(this, new ForgotPasswordEventArgs { email = forgotemail });
            }
        }
    }

    public void UnShowPanel()
    {
        Email.text = string.Empty;

        LeaveForgotPasswordButton.gameObject.SetActive(false);
    }

    public void ShowPanel()
    {
        LeaveForgotPasswordButton.gameObject.SetActive(true);

        ForgotPasswordPanel.PanelOn();
    }

    void Update()
    {
        if (StateControl.CurrentAppState == AppStateControl.AppState.ForgotPassword)
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                var selectable = system.currentSelectedGameObject.GetComponent<Selectable>();

                if (selectable.name.ToLower().Contains("password") || selectable.name.ToLower().Contains("email"))
                {
                    var targetButton = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown().GetComponent<Button>();
                    
                    if (targetButton != null)
                    {
                        targetButton.onClick.Invoke();
                    }
                }
                else
                {
                    if (selectable.GetComponent<Button>() != null)
                        selectable.GetComponent<Button>().onClick.Invoke();
                }
            }

            if (Input.GetKeyDown(KeyCode.Tab))
            {
                var targetGameObj = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();

                if (targetGameObj != null)
                {

                    var inputField = targetGameObj.GetComponent<InputField>();

                    if (inputField != null)
                    {
                        inputField.OnPointerClick(new PointerEventData(system));
                    }

                    system.SetSelectedGameObject(targetGameObj.gameObject, new BaseEventData(system));
                }
            }
        }
    }
}
