using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using BradazaImplementationFramework;
using static Bradaza.Auth;
using Bradaza.Asset;
#if MORPH_EXPERIENCES
using MorphExperiences;
#endif
using Bradaza;
using System;
using System.Security.Cryptography;
using UnityEngine.EventSystems;

public class DesktopLoginView : ViewBase, ILogin
{
    public Button LoginButton;
    public InputField Username;
    public InputField Password;
    public GameObject NoClickPanel;
    public UNOui_Panel LoginPanel;
    public UNOui_Panel PrivacyPolicyPanel;
    public Button PrivacyPolicyOn;
    public Button PrivacyPolicyOff;
    public Button CreateAccountButton;
    public Button ForgotPasswordButton;
    public UNOui_Panel SuccessFailPanel;
    public Button SuccessFailPanel_OkayButton;
    public Text SuccessFailPanel_DisplayText;
    public Text SubTextErrorMessage;
    public UNOui_Panel LanguagePanel;
    public bool isAutoLogin = false;
    private EventSystem system;
    public string userName = string.Empty;
    public string password = string.Empty;
    public string currentUserName = string.Empty;
    public string currentPassword = string.Empty;

    private const string AUTO_REGISTER_USER_KEY = "AutoRegisteredUsername";
    private const string AUTO_REGISTER_PW_KEY = "AutoRegisteredPassword";

    public event EventHandler LoginAttempt;
    public event EventHandler GoToCreateAccount;
    public event EventHandler GoToForgotPassword;

    void Start()
    {
        system = EventSystem.current;
        // These handlers are private, so no inspector listener can reach them: the view joins them itself.
        CreateAccountButton.onClick.AddListener(CreateAccountButtonClicked);
        ForgotPasswordButton.onClick.AddListener(ForgotPasswordButtonClicked);
        SuccessFailPanel_OkayButton.onClick.AddListener(SuccessFailPanel_OkayClicked);
    }

    void SuccessFailPanel_OkayClicked()
    {
        if (StateControl.CurrentAppState == AppStateControl.AppState.Login)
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
                LanguagePanel.PanelOn();
                LoginPanel.PanelOn();
            }
        }
    }

    void OnDestroy()
    {
    }

    void ForgotPasswordButtonClicked()
    {
        if (GoToForgotPassword != null)
        {
            GoToForgotPassword(this, new EventArgs());
        }
    }

    void CreateAccountButtonClicked()
    {
        if (GoToCreateAccount != null)
        {
            GoToCreateAccount(this, new EventArgs());
        }
    }

    static string RandomString(int len)
    {
        const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
        string res = "";

        using (var rng = RandomNumberGenerator.Create())
        {
            byte[] buffer = new byte[1];

            for (int i = 0; i < len; i++)
            {
                do
                {
                    rng.GetBytes(buffer);
                }
                while (buffer[0] >= 252);

                res += chars[buffer[0] % chars.Length];
            }
        }

        return res;
    }

    private void AutoRegisterComplete(AuthError result, string username, string pw)
    {
        if (result == AuthError.Success)
        {
            PlayerPrefs.SetString(AUTO_REGISTER_USER_KEY, username);
            PlayerPrefs.SetString(AUTO_REGISTER_PW_KEY, pw);
            Debug.Log("Successfully auto registered account: " + username);
            Login(username, pw);
        }
        else
        {
            Debug.LogError("Failed to auto register account: " + username);
        }
    }

    private void AutoRegisterAndLogin()
    {
        string username = "vrchat-" + RandomString(8);
        string pw = RandomString(8);

        if (VRSingleton<PlatformHandler>.Instance.vendorType == VendorType.VRChat)
        {
            username = "vrchat-" + RandomString(8);
        }
        else if (VRSingleton<PlatformHandler>.Instance.vendorType == VendorType.Samsung)
        {
            username = "samsung-" + RandomString(8);
            pw = "samsung";
        }

        string email = username + "@users.example";
        Debug.Log("Auto registering user: " + username);
        BradazaAppManager.CreateAccount(email, username, pw,
            (AuthError success) => { AutoRegisterComplete(success, email, pw); });
    }

    private void Login(string user, string pw)
    {
        Username.text = user;
        Password.text = pw;

        Debug.Log("Logging in as: " + Username.text);
        Login();
    }

    public void AutoLogin()
    {
        string autoUser = PlayerPrefs.GetString(AUTO_REGISTER_USER_KEY);
        string autoPw = PlayerPrefs.GetString(AUTO_REGISTER_PW_KEY);

        if (String.IsNullOrEmpty(autoUser) || String.IsNullOrEmpty(autoPw))
        {
            AutoRegisterAndLogin();
        }
        else
        {
            Login(autoUser, autoPw);
        }
    }

    public void ResetUserName()
    {
        PlayerPrefs.SetString("SavedEmail", string.Empty);
        PlayerPrefs.Save();
    }

    public void SetAutoLogin(bool inMode)
    {
        if (inMode)
        {
            PlayerPrefs.SetInt("IsAutoLogin", 1);
        }
        else
        {
            PlayerPrefs.SetInt("IsAutoLogin", 0);
        }

        PlayerPrefs.Save();
    }

    public void ShowPanel()
    {
        NoClickPanel.SetActive(false);
        LanguagePanel.PanelOn();

        if (!PlayerPrefs.HasKey("IsAutoLogin"))
        {
            SetAutoLogin(true);
            isAutoLogin = true;
        }
        else
        {
            bool inIsAutologin = false;

            if (PlayerPrefs.GetInt("IsAutoLogin") == 1)
            {
                inIsAutologin = true;
            }

            isAutoLogin = inIsAutologin;
        }

        if (isAutoLogin)
        {
            AutoLogin();
        }
        else
        {
            if (PlayerPrefs.HasKey("SavedEmail") &&
                PlayerPrefs.GetString("SavedEmail") != string.Empty)
            {
                string savedUsername = PlayerPrefs.GetString("SavedEmail");
                Username.text = savedUsername;
            }

            LoginPanel.PanelOn();

            if (Username.text.Length > 0)
            {
                Password.OnPointerClick(new PointerEventData(system));
                system.SetSelectedGameObject(Password.gameObject, new BaseEventData(system));
            }
            else
            {
                Username.OnPointerClick(new PointerEventData(system));
                system.SetSelectedGameObject(Username.gameObject, new BaseEventData(system));
            }
        }
    }

    public void UnShowPanel()
    {
        WaitControl.WaitAFrame(() =>
        {
            LanguagePanel.PanelOff();
        });
    }

    public void PrivacyPolicyOpen()
    {
        LanguagePanel.PanelOff();
        PrivacyPolicyPanel.PanelOn();
    }

    public void PrivacyPolicyClosed()
    {
        LanguagePanel.PanelOn();
        LoginPanel.PanelOn();
    }

    public void Login()
    {
        string inUserName = Username.text;
        string inPassword = Password.text;

        if (!string.IsNullOrEmpty(inUserName) && !string.IsNullOrEmpty(inPassword))
        {
            NoClickPanel.SetActive(true);

            if (LoginAttempt != null)
            {
                LoginAttempt(this, new LoginEventArgs { username = inUserName, password = inPassword });
            }
        }
    }

    public void LoginComplete(AuthError status_code)
    {
        if (status_code == AuthError.Success)
        {
            if (PlayerPrefs.HasKey("SavedEmail"))
            {
                string savedUsername = PlayerPrefs.GetString("SavedEmail");
                if (savedUsername != Username.text)
                {
                    PlayerPrefs.SetString("SavedEmail", Username.text);
                    PlayerPrefs.Save();
                }
            }
            else
            {
                PlayerPrefs.SetString("SavedEmail", Username.text);
                PlayerPrefs.Save();
            }

            BradazaNetManager.Instance().SetLoggedIn(Auth.GetCookie());

            BradazaShopManager.Instance().PopulateProducts(null);

            StateControl.CurrentAppState = AppStateControl.AppState.ContentInstall;
        }
        else
        {
            Debug.Log("Status code from failed login: " + status_code);

            Password.text = string.Empty;

            NoClickPanel.SetActive(false);

            SuccessFailPanel_DisplayText.text = AppLocalizationManager.LocalContainer.Error;
            SuccessFailPanel.PanelOn();
            LanguagePanel.PanelOff();

            if (SubTextErrorMessage != null)
            {
                switch (status_code)
                {
                    case AuthError.InvalidEmailOrPassword:
                        SubTextErrorMessage.text = AppLocalizationManager.LocalContainer.InvalidEmailOrPassword;
                        break;
                    default:
                        SubTextErrorMessage.text = AppLocalizationManager.LocalContainer.UnknownError;
                        break;
                }
            }
        }
    }

    void Update()
    {
        if (StateControl.CurrentAppState == AppStateControl.AppState.Login)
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
