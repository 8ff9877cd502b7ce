/*
 * Runs the settings side panel. Opening it turns off camera control, shows the panel and its
 * background, then sets up all four pages with Profile showing. Exiting turns camera control back
 * on, closes each page and hides the panel, so the next opening rebuilds the pages. Tab buttons
 * show one page and hide the other three. Other buttons open fixed web pages in the system
 * browser.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SettingsSide : MonoBehaviour
{
    public CameraController characterCamers;

    public Button SettingsButton;
    public Button ExitButton;

    public UNOui_Panel MainPanel;

    public TextMeshProUGUI versionText;

    public Button Profile;
    public Button Settings;
    public Button Billing;
    public Button ArtTestingSettings;

    public GameObject ProfileGameObject;
    public GameObject SettingsGameObject;
    public GameObject BillingGameObject;
    public GameObject ArtTestingGameObject;

    public Button Discord;
    public Button FAQ;
    public Button Trello;
    public Button Support;
    public Button EULA;
    public Button PrivacyPolicy;

    public SettingsProfile settingsProfile;
    public SettingsSettings settingsSettings;
    public SettingsBilling settingsBilling;
    public ArtTestingSettings settingsArtTesting;

    public bool IsShowing = false;
    /// <summary>
    /// Set in Start, so it stays null until Start has run.
    /// </summary>
    public static SettingsSide Instance;

    // Start is called before the first frame update
    void Start()
    {
        Instance = this;

        SettingsButton.onClick.AddListener(SettingsButtonClicked);
        ExitButton.onClick.AddListener(ExitButtonClicked);

        // The background image is shown only while the panel is open.
        MainPanel.GetComponent<Image>().enabled = false;
        versionText.text = Application.version;
        

        // Each link button passes a fixed address to Application.OpenURL.
        Discord.onClick.AddListener(() =>
        {
            OpenUrl("https://community.avatarmaker.example/invite/avatar-app");
        });

        FAQ.onClick.AddListener(() =>
        {
            OpenUrl("https://www.avatarmaker.example/FAQ");
        });

        Trello.onClick.AddListener(() =>
        {
            OpenUrl("https://boards.avatarmaker.example/avatar-app-community-updates");
        });

        Support.onClick.AddListener(() =>
        {
            OpenUrl("https://www.avatarmaker.example/vrchat-support");
        });

        EULA.onClick.AddListener(() =>
        {
            OpenUrl("https://www.avatarmaker.example/vrchat-eula");
        });

        PrivacyPolicy.onClick.AddListener(() =>
        {
            OpenUrl("https://www.avatarmaker.example/vrchat-privacypolicy");
        });

        Billing.onClick.AddListener(BillingClicked);
        Profile.onClick.AddListener(ProfileClicked);
        Settings.onClick.AddListener(SettingsClicked);

        ArtTestingSettings.onClick.AddListener(ArtTestingSettingClicked);
    }

    void ArtTestingSettingClicked()
    {
        ArtTestingGameObject.SetActive(true);

        ProfileGameObject.SetActive(false);
        BillingGameObject.SetActive(false);
        SettingsGameObject.SetActive(false);
    }

    void ProfileClicked()
    {
        ArtTestingGameObject.SetActive(false);

        ProfileGameObject.SetActive(true);
        BillingGameObject.SetActive(false);
        SettingsGameObject.SetActive(false);
    }

    void SettingsClicked()
    {
        ArtTestingGameObject.SetActive(false);

        ProfileGameObject.SetActive(false);
        BillingGameObject.SetActive(false);
        SettingsGameObject.SetActive(true);
    }

    void BillingClicked()
    {
        ArtTestingGameObject.SetActive(false);

        ProfileGameObject.SetActive(false);
        BillingGameObject.SetActive(true);
        SettingsGameObject.SetActive(false);
    }

    void OpenUrl(string url)
    {
        Application.OpenURL(url);
    }

    /// <summary>
    /// Profile always becomes the visible page first, then each page runs its Setup.
    /// </summary>
    void Setup()
    {
        ProfileClicked();

        settingsProfile.Setup();
        settingsBilling.Setup();
        settingsSettings.Setup();
        settingsArtTesting.Setup();
    }

    void SettingsButtonClicked()
    {
        characterCamers.isEnabled = false;

        MainPanel.PanelOn();
        MainPanel.GetComponent<Image>().enabled = true;


        Setup();

        // Public flag, true only between opening and exiting.
        IsShowing = true;
    }

    /// <summary>
    /// Closing the profile page destroys its avatar slots, so the next opening rebuilds them.
    /// </summary>
    void ExitButtonClicked()
    {
        characterCamers.isEnabled = true;

        settingsProfile.Close();
        settingsBilling.Close();
        settingsSettings.Close();
        settingsArtTesting.Close();

        MainPanel.PanelOff();
        MainPanel.GetComponent<Image>().enabled = false;

        IsShowing = false;
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
