/*
 * Drives the avatar app's screens as a state machine over AppState. Assigning CurrentAppState runs
 * AppStateIsChanging, which first clears what the old state owned, then shows and loads the new
 * state's panel, then raises OnAppStateChanged. OnEnable wires the UI controls and the static
 * BradazaAppManager events to the handlers here, and OnDisable removes them. compileType routes
 * most work either to the mobile helpers (AppBaseFiguresControl, MobileUISelectionControl) or to
 * the desktop ones (DesktopNewAvatarControl, DesktopUISelectionControl). After login, control runs
 * through a chain of download callbacks: ContentInstall, data store update, app avatars, user
 * avatars, and then MyAvatars or NewAvatar.
 */
using Bradaza;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using Bradaza.Asset;
using System.Linq;
using UnityEngine.EventSystems;
using WelsaDex.Primitives;
using DG.Tweening;
using SimpleInputNamespace;
using BradazaImplementationFramework;

namespace BradazaImplementationFramework
{
/// <summary>
/// OnEnable checks the zoom, share, export, auto-spin, logout and delete controls for null before
/// wiring them. The other controls it touches are wired without a check, so they must be assigned
/// in the Inspector.
/// </summary>
public class BradazaImplementationDesktopUIControl : MonoBehaviour
{
    [Header("Loading")]
    public UNOui_Animate LoadingPanel;

    [Header("SplashScreen")]
    public GameObject SplashScreen_MainObject;
    public UNOui_Panel SplashScreenPanel;
    public Button SplashScreenButton;

    /// <summary>
    /// Label colours for the filter tabs. Full alpha marks the chosen tab and one-third alpha marks
    /// the others. The black pair is used on the MyAvatars tabs.
    /// </summary>
    private Color SelectedTextColor = new Color(0f, 0f, 0f, 1f);
    private Color UnSelectedTextColor = new Color(0f, 0f, 0f, .33f);
    /// <summary>
    /// The white pair colours the NewAvatar filter tabs in
    /// AvatarCreationNewAvatarFilterButtonPressed.
    /// </summary>
    private Color NewAvatarSelectedTextColor = new Color(1f, 1f, 1f, 1f);
    private Color NewAvatarUnSelectedTextColor = new Color(1f, 1f, 1f, .33f);

    [Space(10)]
    [Header("Login")]
    public GameObject Login_MainLoginObject;
    public InputField Login_UsernameInput;
    public InputField Login_PasswordInput;
    public Button Login_SubmitCredentialsButton;
    public Button Login_CreateAccount;
    public Button Login_ForgotPassword;
    public UNOui_Panel LoginPanel;

    [Space(10)]
    [Header("Particles")]
    public GameObject Particles;
    public GameObject MouseClickParticles;

    [Space(10)]
    [Header("CreateAccount")]
    public GameObject CreateAccount_MainCreateAccountObject;
    public InputField CreateAccount_UsernameInput;
    public InputField CreateAccount_EmailInput;
    public InputField CreateAccount_PasswordInput;
    public Button CreateAccount_SignUpButton;
    public UNOui_Panel CreateAccountPanel;
    public Toggle AgeGateToggle;

    [Space(10)]
    [Header("ForgotPassword")]
    public GameObject ForgotPassword_MainForgotPasswordObject;
    public InputField ForgotPassword_EmailInput;
    public Button ForgotPassword_ResetPasswordButton;
    public UNOui_Panel ForgotPasswordPanel;

    [Space(10)]
    [Header("NetworkDataPanel")]
    public GameObject NetworkDataPanel_MainObject;
    public Button NetworkDataPanel_OkayButton;
    public Text NetworkDataPanel_DisplayText;
    public UNOui_Panel NewtworkDataSentPanel;

    [Space(10)]
    [Header("BackButton")]
    public Button BackButton_BackButton;
    public Button[] BackButton_BackButtonList;

    [Space(10)]
    [Header("MyAvatars")]
    public GameObject MyAvatars_MainMyAvatarsObject;
    public Button MyAvatars_NewAvatarButton;
    public Button MyAvatars_AllButton;
    public Button MyAvatars_MaleButton;
    public Button MyAvatars_FemaleButton;
    public RectTransform MyAvatars_ScrollRectContentObject;
    public UNOui_Panel MyAvatarsPanel;
    public GameObject MyAvatarsPrefab;

    [Space(10)]
    [Header("NewAvatar")]
    public GameObject NewAvatar_MainNewAvatarObject;
    public Button NewAvatar_SelectedAvatarButton;
    public GameObject NewAvatar_LodingScreen;
    public ScrollRect NewAvatar_ScrollRect;
    public GameObject OvalBackgroundImage;

    public Button NewAvatar_AllButton;
    public Button NewAvatar_MaleButton;
    public Button NewAvatar_FemaleButton;
    public UNOui_Panel NewAvatarPanel;
    public GameObject NewAvatarPrefab;

    [Space(10)]
    [Header("EditMode")]
    public GameObject EditMode_MainEditModeObject;
    public Button EditMode_ZoomOutButton;
    public Button EditMode_ZoomInButton;
    public Button EditMode_OverallRandomButton;
    public Button EditMode_UndoButton;
    public Button EditMode_RedoButton;
    public Button EditMode_BodyButton;
    public Button EditMode_ClothingButton;
    public Button EditMode_ShareButton;
    public Toggle EditMode_AutoSpinToggle;
    public InputField EditMode_AvatarNameInput;
    public Button EditMode_ExportButton;
    public Text EditMode_ZoomPercentage;
    public GameObject EditMode_SubCategoryNameScrollContentObject;
    public GameObject EditMode_SelectionItemPanel;
    public GameObject EditMode_ShareBackgroundPlane;
    public PostProcessingBehaviour ReadyRoomPostProcessing;
    public GameObject PanelBackground;
    public UNOui_Panel EditModePanel;
    [HideInInspector]
    public bool isViewerMode;
    public GameObject RRWorld;
    public Camera Camera1;
    public Camera Camera2;
    /// <summary>
    /// Recorded from Camera1 in Start on desktop builds only. ResetRodneyCameraControls copies this
    /// pose to both cameras, so on mobile it restores the fields' default values.
    /// </summary>
    private Vector3 InitialCameraPos;
    private Quaternion InitialCameraRot;
    public GameObject SaveParticles;
    public Material FontMaterial;
    public Material DialogMaterial;
    public GameObject LoadingProgressParent;
    public Transform LoadingBar;
    public GameObject MenuSelectedEffect;

    [Space(10)]
    [Header("SharePanel")]
    public UNOui_Panel SharePanel;
    public Button ShareExitButton;
    public Button ShareCaptureButton;
    public Button ShareToggleAnimationsButton;
    public Button ShareToggleBackgroundButton;
    public Button ShareToggleForegroundButton;
    public GameObject SparklyThingsAtFeet;
    public GameObject FloorLines;
    public Photoshoot photoShootObjectMale;
    public Photoshoot photoShootObjectFemale;
    /// <summary>
    /// The share view flips each object's active state on entry and flips it again on exit. The
    /// objects must therefore be in their normal edit-mode state when sharing starts.
    /// </summary>
    public GameObject[] ThingsToToggleForShare;
    /// <summary>
    /// Found once in Awake with FindObjectOfType. It is static so that SetZoomAmount can use it
    /// without an instance.
    /// </summary>
    public static UNO_CameraOrbit cameraOrbit;
    public Text GunterShareName;

    [Space(10)]
    [Header("ContentInstallScreen")]
    public GameObject ContentInstallScreen_MainObject;
    public UNOui_Panel ContentInstallPanel;
    public Camera ReadyRoomCamera;

    [Space(10)]
    [Header("RodneyViewerSetup")]
    public GameObject AvatarSpinner;
    public List<GameObject> BackgroundObjects;
    public List<GameObject> ForegroundObjects;

    [Space(10)]
    [Header("SavePanel")]
    public GameObject SavePanel_MainObject;
    public Button SavePanel_Save;
    public Button SavePanel_Cancel;
    public Button SavePanel_DontSave;
    public UNOui_Panel SavePanel;

    [Space(10)]
    [Header("ExportControl")]
    public GameObject ExportControl;
    public GameObject ExportingInProgressPanel;
    public UNOui_Panel ExportPanel;

    [Space(10)]
    [Header("LogoutDialog")]
    public GameObject LogoutMainObject;
    public Button LogOutConfirmButton;
    public Button LogOutCancelButton;
    public UNOui_Panel LogoutPanel;

    [Space(10)]
    [Header("DeleteDialog")]
    public GameObject DeleteDialogMainObject;
    public Button DeleteDialogConfirmButton;
    public Button DeleteDialogCancelButton;
    public Text DeleteDialogText;
    public UNOui_Panel DeletePanel;

    [Space(10)]
    [Header("3DCamera")]
    public Transform ThreeDCamera;


    [Space(10)]
    [Header("NoClickPanel")]
    public GameObject NoClickPanel;

    [Space(10)]
    [Header("SidePanelForMobile")]
    public GameObject SidePanelGameObject;
    public UnityEngine.UI.Button SidePanelBtn;
    public UnityEngine.UI.Button SidePanelBlockAllClicksButton;
    public UnityEngine.UI.Button SidePanel_MyAvatars_Btn;
    public UnityEngine.UI.Button SidePanel_Settings_Btn;
    public UnityEngine.UI.Button SidePanel_Logout_Btn;
    /// <summary>
    /// Tracks which side-panel page is showing. SettingsSidePanelClicked and
    /// MyAvatarSidePanelClicked only act when the flag says the other page is open.
    /// </summary>
    private bool isInSettingsPanel;
    public GameObject Settings_TextObject;
    public GameObject MyAvatars_TextObject;
    public GameObject TopPanel_NewAvatarButtonObject;
    public Text SidePanelNameObject;

    [Space(10)]
    [Header("SettingsPanelForMobile")]
    public GameObject Settings_PanelObject;
    public UnityEngine.UI.Button GIF_SIZE_SM;
    public UnityEngine.UI.Button GIF_SIZE_REG;
    public UnityEngine.UI.Button GIF_SIZE_LARGE;
    public UnityEngine.UI.Button GIF_QUALITY_LOW;
    public UnityEngine.UI.Button GIF_QUALITY_MED;
    public UnityEngine.UI.Button GIF_QUALITY_HIGH;
    public UnityEngine.UI.Button IMAGE_SIZE_SM;
    public UnityEngine.UI.Button IMAGE_SIZE_REG;
    public UnityEngine.UI.Button IMAGE_SIZE_LARGE;
	public GameObject AvatarSelectionScrollViewObject;
	public GameObject SecretSettingsPanel;

    [Space(10)]
    [Header("ShareStuffForMobile")]
    public GameObject Parent_ShareObject;
    public GameObject ShareMask;
    public GameObject ShareHolder;
    public GameObject RodneyDomeEnivronment;

    [Space(10)]
    [Header("AvatarCreationMobile")]
    public UnityEngine.UI.Button AvatarCreation_MenuSlideButton;
    public GameObject AvatarCreation_TopPanel;
    public GameObject AvatarCreation_SlidePanelObject;

    [Space(10)]
    [Header("ThumbnailRoom")]
    public GameObject ThumbnailRoom;

    [Space(10)]
    [Header("Language DropPanel")]
    public UNOui_Panel LanguagePanel;

    /// <summary>
    /// Assigned in Awake. The static helpers TurnUndoOn, TurnRedoOn and SetAppStateExternally reach
    /// the screen through it.
    /// </summary>
    public static BradazaImplementationDesktopUIControl uiControl;
    private static bool initialDataStoreUpdateDone;
    /// <summary>
    /// Chooses between the mobile and desktop branches throughout the class. OnEnable and OnDisable
    /// also read it, so it has to hold its final value before the component is enabled, or the
    /// wrong set of listeners is attached and removed.
    /// </summary>
    public MyAvatarsControl.CompileType compileType;

    public RuntimeAnimatorController maleSnapShotPose;
    public RuntimeAnimatorController femaleSnapShotPose;

    public Button PrivacyPolicyOn;
    public Button PrivacyPolicyOff;
    public UNOui_Panel PrivacyPolicyPanel;

    /// <summary>
    /// Whether the mobile avatar-creation slide panel is currently lowered. Each completed press of
    /// AvatarCreationSlidePanelButtonPressed flips it.
    /// </summary>
    bool isDown = false;

    /// <summary>
    /// Set when a slide-panel tween starts and cleared in AvatarCreationBottomPanelMovingStopped,
    /// so presses during a slide are ignored.
    /// </summary>
    bool isMoving = false;
    /// <summary>
    /// Set while the side panel tweens closed so that repeated taps do not start overlapping close
    /// tweens. SidePanelMoveComplete clears it.
    /// </summary>
    bool sidePanelMoving = false;

    /// <summary>
    /// Starts at Unknown, the enum's default value, so the first real state assigned always counts
    /// as a change.
    /// </summary>
    AppState m_currentAppState;

    private EventSystem system;
    private static bool delaySet;

    public delegate void AppStateChanged(AppState currentState, AppState previousState);
    /// <summary>
    /// Raised at the very end of AppStateIsChanging with the new state first. By then both the
    /// teardown and the setup have run, but the backing field still holds the previous state.
    /// </summary>
    public static event AppStateChanged OnAppStateChanged;
    /// <summary>
    /// Assigning the current state does nothing. A different state runs AppStateIsChanging before
    /// m_currentAppState is written, so the getter still returns the old state inside that call. If
    /// setup code assigns CurrentAppState again, this outer assignment overwrites that value once
    /// setup returns.
    /// </summary>
    public AppState CurrentAppState
    {
        get { return m_currentAppState; }
        set
        {
            if (value != m_currentAppState)
            {
                AppStateIsChanging(m_currentAppState, value);
                m_currentAppState = value;
            }
        }
    }

    public enum AppState
    {
        Unknown,
        Splash,
        Login,
        CreateAccount,
        ForgotPassword,
        ContentInstall,
        MyAvatars,
        NewAvatar,
        EditAvatar,
        Export
    }

    /// <summary>
    /// The first switch tears down the state being left: typed credentials, avatar lists, preview
    /// avatars, the edit camera and undo history. The second switch shows the entered state's panel
    /// and starts its data loading.
    /// </summary>
    private void AppStateIsChanging(AppState previousState, AppState newState)
    {
        Debug.Log("app state changed to: " + newState);
        switch (previousState)
        {
            case AppState.Splash:
                break;
            case AppState.Login:
                // Leaving Login clears only the password. The username or email stays in the
                // field.
                Login_PasswordInput.text = string.Empty;
                break;
            case AppState.CreateAccount:
                CreateAccount_EmailInput.text = string.Empty;
                CreateAccount_PasswordInput.text = string.Empty;
                CreateAccount_UsernameInput.text = string.Empty;
                // The age gate is unticked so that the next visit to CreateAccount must confirm it
                // again.
                AgeGateToggle.isOn = false;
                break;
            case AppState.ForgotPassword:
                ForgotPassword_EmailInput.text = string.Empty;
                break;
            case AppState.ContentInstall:
                LoadingPanel.Off();
                break;
            case AppState.MyAvatars:
                // The avatar buttons are destroyed when MyAvatars is left and rebuilt by the
                // MyAvatars setup when it is entered again.
                MyAvatarsControl.DeleteAllAndUnsubscribeButtons(null);
                break;
            case AppState.NewAvatar:
                // The base-avatar previews are destroyed by whichever helper built them for this
                // build type, matching the NewAvatar setup below.
                if (compileType == MyAvatarsControl.CompileType.Mobile)
                {
                    AppBaseFiguresControl.DestroyAllAvatars(true);
                }
                else
                {
                    DesktopNewAvatarControl.DestroyAllAvatars(true);
                }
                break;
            case AppState.EditAvatar:
            {
                // Leaving edit mode resets and disables the orbit camera, empties the item
                // selection list and drops undo history, so the next avatar starts with empty
                // undo.
                cameraOrbit.ResetCamera(false, false);
                cameraOrbit.on = false;
                DesktopUISelectionControl.ClearOutItemSelectionList();
                UndoRedoControl.ResetUndo();
                break;
            }
            case AppState.Export:
                break;
            default:
                break;

        }

        switch (newState)
        {
            case AppState.Splash:
                BackButton_BackButton.gameObject.SetActive(false);
                break;
            case AppState.Login:
                // The language panel shows alongside the login panel. ContentInstall hides it
                // again.
                LanguagePanel.PanelOn();
                BackButton_BackButton.gameObject.SetActive(false);
                LoginPanel.PanelOn();

                // Pre-fills the username with the address stored by BradazaAppManager_OnLoggedIn
                // after the last successful login.
                if(PlayerPrefs.HasKey("SavedEmail"))
                {
                    var mail = PlayerPrefs.GetString("SavedEmail");
                    Login_UsernameInput.text = mail;
                }
                break;
            case AppState.CreateAccount:
                BackButton_BackButton.gameObject.SetActive(true);
                CreateAccountPanel.PanelOn();
                break;
            case AppState.ForgotPassword:
                BackButton_BackButton.gameObject.SetActive(true);
                ForgotPasswordPanel.PanelOn();
                break;
            case AppState.ContentInstall:
                LanguagePanel.PanelOff();
                ContentInstallPanel.PanelOn();
                // ToggleNoClickPanel(false) also turns LoadingPanel off, so LoadingPanel.On must
                // come after it for the loading panel to stay visible during the downloads.
                ToggleNoClickPanel(false);
                LoadingPanel.On();
                // The closet's items report their progress (BradazaAppManager_OnWebContentFetchProgress),
                // and the last one starts the morph and pose downloads and the data store update.
                BradazaAppManager.DownloadCloset();
                break;
            case AppState.MyAvatars:
            {
                // On mobile, the filter handler resets the scroll position, clears the list,
                // recolours the tabs and rebuilds with the All filter. Desktop does the scroll
                // reset and the rebuild directly.
                if(compileType == MyAvatarsControl.CompileType.Mobile)
                {
                    MyAvatarsFilterButtonPressed("ALL");
                }
                else
                {
                    MyAvatars_ScrollRectContentObject.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                    MyAvatarsControl.SetUpMyAvatars(MyAvatars_ScrollRectContentObject.gameObject, MyAvatarsControl.MyAvatarsFilterType.All, compileType);
                }
                BackButton_BackButton.gameObject.SetActive(true);
                MyAvatarsPanel.PanelOn();
                // Callers such as MyAvatarsNewAvatarClicked or the login path may leave the input
                // blocker on; entering MyAvatars clears it.
                ToggleNoClickPanel(false);
                break;
            }
            case AppState.NewAvatar:
            {

                NewAvatarPanel.PanelOn();
                BackButton_BackButton.gameObject.SetActive(true);
                // Desktop shows base avatars as scene objects. Mobile fills the scroll view
                // through AppBaseFiguresControl.
                if (compileType == MyAvatarsControl.CompileType.Desktop)
                {
                    DesktopNewAvatarControl.SetUpBaseAvatarsInScene();
                }
                else
                {
                    // The oval backdrop is shown only when the mobile base figures are 3D objects
                    // rather than images.
                    OvalBackgroundImage.SetActive(!AppBaseFiguresControl.useImages);
                    AppBaseFiguresControl.PopulateScrollViewWithBaseAvatars("All");
                }
                break;
            }
            case AppState.EditAvatar:
            {

                // The orbit camera is switched on and reset to its start view on every entry into
                // edit mode.
                cameraOrbit.on = true;
                cameraOrbit.ResetCamera(false, false);
                Debug.Log("Going to editMode");
                // Reads the current avatar's name, so callers must call SetCurrentAvatarItem
                // before switching to EditAvatar. Both BradazaAppManager_OnAvatarCreatedForEditing
                // and DesktopNewAvatarControl_OnAvatarSelected do so.
                EditMode_AvatarNameInput.text = BradazaAppManager.GetCurretnAvatarItemName();

                // The selection state is cleared to Unknown before EditMode_BodyButtonClicked
                // opens the Body category. Edit mode therefore opens on Body without a category or
                // sub-category carried over from the previous avatar.
                if (compileType == MyAvatarsControl.CompileType.Desktop)
                {
                    DesktopUISelectionControl.currentCatType = BradazaImplementationEnums.Categories.Unknown;
                    DesktopUISelectionControl.currentSelectionType = DesktopUISelectionControl.ItemSelectionCardType.Unknown;
                    DesktopUISelectionControl.currentSubCatType = BradazaImplementationEnums.SubCategories.Unknown;
                }
                else
                {
                    MobileUISelectionControl.CurrentType = BradazaImplementationEnums.Categories.Unknown;
                    MobileUISelectionControl.CurrentSubType = BradazaImplementationEnums.SubCategories.Unknown;
                }
                EditMode_BodyButtonClicked();

                BackButton_BackButton.gameObject.SetActive(true);
                EditModePanel.PanelOn();
                // This runs last in the setup, so it clears the blocker that the avatar-loading
                // callers turned on.
                ToggleNoClickPanel(false);
                break;
            }
            // Export only shows the back button. The export panel itself is opened by
            // EditMode_ExportButtonClicked and closed by RPOExportControl_OnExportDone.
            case AppState.Export:
                BackButton_BackButton.gameObject.SetActive(true);
                break;
            default:
                break;
        }
        if (OnAppStateChanged != null)
            OnAppStateChanged(newState, previousState);
    }

    /// <summary>
    /// Listeners added here are removed in OnDisable in the same grouping, so add any new control
    /// to both methods. The BradazaAppManager, DesktopNewAvatarControl, DesktopExportView and
    /// ShareControl events are static, so a missed unsubscribe would keep calling into this
    /// component after it is disabled or destroyed.
    /// </summary>
    void OnEnable()
    {
       
        //LoginPanel
        Login_SubmitCredentialsButton.onClick.AddListener(this.LoginSubmitClicked);

        // create account
        CreateAccount_SignUpButton.onClick.AddListener(this.SubmitCreateAccountCredentials);

        // forgot password
        ForgotPassword_ResetPasswordButton.onClick.AddListener(this.SubmitForgotPassword);

        // back button
        BackButton_BackButton.onClick.AddListener(this.BackButtonPushed);

        // all back buttons
        foreach (Button btn in BackButton_BackButtonList)
        {
            // The shared back button was already wired above. Skipping it here keeps a click from
            // running BackButtonPushed twice.
            if( btn != BackButton_BackButton)
                btn.onClick.AddListener(this.BackButtonPushed);

        }


        // my avatars
        MyAvatars_NewAvatarButton.onClick.AddListener(this.MyAvatarsNewAvatarClicked);

        // new avatar
        NewAvatar_SelectedAvatarButton.onClick.AddListener(this.NewAvatar_NewAvatarSelected);

        //login
        Login_CreateAccount.onClick.AddListener(this.LoginCreateAccountClicked);
        Login_ForgotPassword.onClick.AddListener(this.LoginForgotPasswordClicked);

        // edit mode
        if (EditMode_ZoomInButton != null)
        {
            EditMode_ZoomInButton.onClick.AddListener(this.EditMode_ZoomInButtonClicked);
            // A long press on a zoom button repeats the zoom through DesktopUIControl_OnLongClick.
            // Each zoom button must carry a ButtonTouchControl, or GetComponent returns null here.
            EditMode_ZoomInButton.GetComponent<ButtonTouchControl>().OnLongClick += DesktopUIControl_OnLongClick;
        }

        if (EditMode_ZoomOutButton != null)
        {
            EditMode_ZoomOutButton.onClick.AddListener(this.EditMode_ZoomOutButtonClicked);
            EditMode_ZoomOutButton.GetComponent<ButtonTouchControl>().OnLongClick += DesktopUIControl_OnLongClick;
        }

        EditMode_OverallRandomButton.onClick.AddListener(this.EditMode_OverallRandomButtonClicked);
        EditMode_UndoButton.onClick.AddListener(this.EditMode_UndoButtonClicked);
        EditMode_RedoButton.onClick.AddListener(this.EditMode_RedoButtonClicked);
        EditMode_BodyButton.onClick.AddListener(this.EditMode_BodyButtonClicked);

        if (EditMode_ShareButton != null)
        {
            EditMode_ShareButton.onClick.AddListener(this.EditMode_ShareButtonClicked);
        }

        EditMode_BodyButton.onClick.AddListener(this.EditMode_BodyButtonClicked);
        EditMode_ClothingButton.onClick.AddListener(this.EditMode_ClothingButtonClicked);

        if (EditMode_ExportButton != null)
        {
            EditMode_ExportButton.onClick.AddListener(this.EditMode_ExportButtonClicked);
        }
        // The export view reports completion here, which hides the export panels and restores the
        // back button.
        DesktopExportView.OnExportDone += RPOExportControl_OnExportDone;

        if (EditMode_AutoSpinToggle != null)
        {
            EditMode_AutoSpinToggle.onValueChanged.AddListener(this.EditMode_AutoSpinToggleClicked);
        }
        EditMode_AvatarNameInput.onEndEdit.AddListener(this.EditMode_AvatarNameChanged);
        // - edit mode

        // bradaza stuff
        BradazaAppManager.OnLoggedIn += BradazaAppManager_OnLoggedIn;
        BradazaAppManager.OnAccountCreated += BradazaAppManager_OnAccountCreated;
        BradazaAppManager.OnAvatarCreatedForEditing += BradazaAppManager_OnAvatarCreatedForEditing;
        BradazaAppManager.OnDataStoreUpdated += BradazaAppManager_OnDataStoreUpdated;
        BradazaAppManager.OnDownloadingAppAvatarsDone += BradazaAppManager_OnDownloadingAppAvatarsDone;
        BradazaAppManager.OnDownloadingUserAvatarsDone += BradazaAppManager_OnDownloadingUserAvatarsDone;
        BradazaAppManager.OnForgotPasswordEmailSent += BradazaAppManager_OnForgotPasswordEmailSent;
        BradazaAppManager.OnItemAddedToFigure += BradazaAppManager_OnItemAddedToFigure;
        BradazaAppManager.OnWebContentFetchProgress += BradazaAppManager_OnWebContentFetchProgress;
        DesktopNewAvatarControl.OnAvatarSelected += DesktopNewAvatarControl_OnAvatarSelected;
        BradazaAppManager.OnItemDoneDownloading += BradazaAppManager_OnItemDoneDownloading;

        SavePanel_Save.onClick.AddListener(this.SavePanel_SaveBtnClicked);
        SavePanel_Cancel.onClick.AddListener(this.SavePanel_CancelBtnClicked);
        SavePanel_DontSave.onClick.AddListener(this.SavePanel_DontSaveBtnClicked);

        if (LogOutConfirmButton != null)
        {
            LogOutConfirmButton.onClick.AddListener(this.LogOutConfirm);
        }
        if (LogOutCancelButton != null)
        {
            LogOutCancelButton.onClick.AddListener(this.LogOutCancel);
        }

        if (DeleteDialogConfirmButton != null)
        {
            DeleteDialogConfirmButton.onClick.AddListener(this.DeleteConfirmed);
        }
        if (DeleteDialogCancelButton != null)
        {
            DeleteDialogCancelButton.onClick.AddListener(this.DeleteCanceled);
        }

        NewAvatar_ScrollRect.onValueChanged.AddListener(this.BaseAvatarScrollRectValueChanged);
        // The NewAvatar scroll rect needs a ScrollRectControl component. Its drag events are
        // forwarded to the base-avatar carousel of the current build type.
        NewAvatar_ScrollRect.GetComponent<ScrollRectControl>().OnDragEnd += this.OnBaseAvatarScrollRectDragEnd;
        NewAvatar_ScrollRect.GetComponent<ScrollRectControl>().OnDragBegin += this.OnBaseAvatarScrollRectDragBegin;
        NewAvatar_ScrollRect.GetComponent<ScrollRectControl>().OnDragged += this.OnBaseAvatarScrollRectDragging;

        NetworkDataPanel_OkayButton.onClick.AddListener(this.OnNetworkDataPanelButtonPushed);

        SplashScreenButton.onClick.AddListener(SplashDone);

        // On mobile, the ScrollRectControl and ScrollRect for each edit-mode strip sit two parents
        // above the strip's content object. That hierarchy must be kept, or these lookups fail.
        if (compileType == MyAvatarsControl.CompileType.Mobile)
        {
            EditMode_SubCategoryNameScrollContentObject.transform.parent.parent.gameObject.GetComponent<ScrollRectControl>().OnDragged += this.UIButtonControl_OnDragged;
            EditMode_SubCategoryNameScrollContentObject.transform.parent.parent.gameObject.GetComponent<ScrollRectControl>().OnDragEnd += this.UIButtonControl_OnDragEnd;
            EditMode_SubCategoryNameScrollContentObject.transform.parent.parent.gameObject.GetComponent<ScrollRectControl>().OnDragBegin += this.UIButtonControl_OnDragBegin;
            EditMode_SubCategoryNameScrollContentObject.transform.parent.parent.gameObject.GetComponent<ScrollRectControl>().gameObject.GetComponent<ScrollRect>().onValueChanged.AddListener(this.ScrollRectValueChanged);


            EditMode_SelectionItemPanel.transform.parent.parent.gameObject.GetComponent<ScrollRectControl>().OnDragged += this.UIButtonControlItemHolder_OnDragged;
            EditMode_SelectionItemPanel.transform.parent.parent.gameObject.GetComponent<ScrollRectControl>().OnDragEnd += this.UIButtonControlItemHolder_OnDragEnd;
            EditMode_SelectionItemPanel.transform.parent.parent.gameObject.GetComponent<ScrollRectControl>().OnDragBegin += this.UIButtonControlItemHolder_OnDragBegin;
            EditMode_SelectionItemPanel.transform.parent.parent.gameObject.GetComponent<ScrollRectControl>().gameObject.GetComponent<ScrollRect>().onValueChanged.AddListener(this.ItemHolder_ScrollRectValueChanged);

            //SidePanel
            SidePanelBtn.onClick.AddListener(this.TopPanelSidePanelPullOutButtonPressed);
            SidePanelBlockAllClicksButton.onClick.AddListener(this.SidePanelBlockAllClicksButtonPressed);

            SidePanel_Settings_Btn.onClick.AddListener(this.SettingsSidePanelClicked);
            SidePanel_MyAvatars_Btn.onClick.AddListener(this.MyAvatarSidePanelClicked);
            SidePanel_Logout_Btn.onClick.AddListener(this.LogoutSidePanelClicked);

            //SettingsPanel
            GIF_SIZE_SM.onClick.AddListener(() => { SettingsGifSizeClicked(GIF_SIZE_SM, SettingsControl.Size.Small); });
            GIF_SIZE_REG.onClick.AddListener(() => { SettingsGifSizeClicked(GIF_SIZE_REG, SettingsControl.Size.Regular); });
            GIF_SIZE_LARGE.onClick.AddListener(() => { SettingsGifSizeClicked(GIF_SIZE_LARGE, SettingsControl.Size.Large); });

            GIF_QUALITY_LOW.onClick.AddListener(() => { SettingsGifQualityClicked(GIF_QUALITY_LOW, SettingsControl.Quality.Low); });
            GIF_QUALITY_MED.onClick.AddListener(() => { SettingsGifQualityClicked(GIF_QUALITY_MED, SettingsControl.Quality.Medium); });
            GIF_QUALITY_HIGH.onClick.AddListener(() => { SettingsGifQualityClicked(GIF_QUALITY_HIGH, SettingsControl.Quality.High); });

            IMAGE_SIZE_SM.onClick.AddListener(() => { SettingsImageSizeClicked(IMAGE_SIZE_SM, SettingsControl.Size.Small); });
            IMAGE_SIZE_REG.onClick.AddListener(() => { SettingsImageSizeClicked(IMAGE_SIZE_REG, SettingsControl.Size.Regular); });
            IMAGE_SIZE_LARGE.onClick.AddListener(() => { SettingsImageSizeClicked(IMAGE_SIZE_LARGE, SettingsControl.Size.Large); });

            //Filter Buttons
            MyAvatars_AllButton.onClick.AddListener(() => { MyAvatarsFilterButtonPressed("ALL"); });
            MyAvatars_MaleButton.onClick.AddListener(() => { MyAvatarsFilterButtonPressed("MALE"); });
            MyAvatars_FemaleButton.onClick.AddListener(() => { MyAvatarsFilterButtonPressed("FEMALE"); });

            //AvatarCreationButtons
            AvatarCreation_MenuSlideButton.onClick.AddListener(this.AvatarCreationSlidePanelButtonPressed);


            NewAvatar_AllButton.onClick.AddListener(() => { AvatarCreationNewAvatarFilterButtonPressed("ALL"); });
            NewAvatar_FemaleButton.onClick.AddListener(() => { AvatarCreationNewAvatarFilterButtonPressed("FEMALE"); });
            NewAvatar_MaleButton.onClick.AddListener(() => { AvatarCreationNewAvatarFilterButtonPressed("MALE"); });

        }
        else
        {
            // Only desktop builds wire the share panel's buttons and the share status event.
            // Mobile sharing runs through the Share category in the selection strips instead.
            ShareCaptureButton.onClick.AddListener(this.SharePanelCaptureButtonPushed);
            ShareToggleAnimationsButton.onClick.AddListener(this.SharePanelAnimationButtonPushed);
            ShareToggleBackgroundButton.onClick.AddListener(this.SharePanelBackgroundButtonPushed);
            ShareToggleForegroundButton.onClick.AddListener(this.SharePanelForegroundButtonPushed);

            ShareControl.OnShareStatusChanged += this.ShareControl_OnShareStatusChanged;
        }

        // The privacy policy buttons are wired for both build types.
        PrivacyPolicyOn.onClick.AddListener(() => { PrivacyPolicyToggle(true); });
        PrivacyPolicyOff.onClick.AddListener(() => { PrivacyPolicyToggle(false); });
    }

    /// <summary>
    /// Mirrors OnEnable so that no UI or static event keeps a reference to this component while it
    /// is disabled.
    /// </summary>
    private void OnDisable()
    {
        //LoginPanel
        Login_SubmitCredentialsButton.onClick.RemoveListener(this.LoginSubmitClicked);

        // create account
        CreateAccount_SignUpButton.onClick.RemoveListener(this.SubmitCreateAccountCredentials);

        // forgot password
        ForgotPassword_ResetPasswordButton.onClick.RemoveListener(this.SubmitForgotPassword);

        // back button
        BackButton_BackButton.onClick.RemoveListener(this.BackButtonPushed);

        // all back buttons
        foreach (Button btn in BackButton_BackButtonList)
        {
            if (btn != BackButton_BackButton)
                btn.onClick.RemoveListener(this.BackButtonPushed);

        }


        // my avatars
        MyAvatars_NewAvatarButton.onClick.RemoveListener(this.MyAvatarsNewAvatarClicked);

        // new avatar
        NewAvatar_SelectedAvatarButton.onClick.RemoveListener(this.NewAvatar_NewAvatarSelected);

        //login
        Login_CreateAccount.onClick.RemoveListener(this.LoginCreateAccountClicked);
        Login_ForgotPassword.onClick.RemoveListener(this.LoginForgotPasswordClicked);

        // edit mode
        if (EditMode_ZoomInButton != null)
        {
            EditMode_ZoomInButton.onClick.RemoveListener(this.EditMode_ZoomInButtonClicked);
            EditMode_ZoomInButton.GetComponent<ButtonTouchControl>().OnLongClick -= DesktopUIControl_OnLongClick;
        }

        if (EditMode_ZoomOutButton != null)
        {
            EditMode_ZoomOutButton.onClick.RemoveListener(this.EditMode_ZoomOutButtonClicked);
            EditMode_ZoomOutButton.GetComponent<ButtonTouchControl>().OnLongClick -= DesktopUIControl_OnLongClick;
        }

        EditMode_OverallRandomButton.onClick.RemoveListener(this.EditMode_OverallRandomButtonClicked);
        EditMode_UndoButton.onClick.RemoveListener(this.EditMode_UndoButtonClicked);
        EditMode_RedoButton.onClick.RemoveListener(this.EditMode_RedoButtonClicked);
        EditMode_BodyButton.onClick.RemoveListener(this.EditMode_BodyButtonClicked);
        if (EditMode_ShareButton != null)
        {
            EditMode_ShareButton.onClick.RemoveListener(this.EditMode_ShareButtonClicked);
        }
        EditMode_ClothingButton.onClick.RemoveListener(this.EditMode_ClothingButtonClicked);

        if (EditMode_ExportButton != null)
        {
            EditMode_ExportButton.onClick.RemoveListener(this.EditMode_ExportButtonClicked);
        }
        DesktopExportView.OnExportDone -= RPOExportControl_OnExportDone;
        if (EditMode_AutoSpinToggle != null)
        {
            EditMode_AutoSpinToggle.onValueChanged.RemoveListener(this.EditMode_AutoSpinToggleClicked);
        }
        EditMode_AvatarNameInput.onEndEdit.RemoveListener(this.EditMode_AvatarNameChanged);
        // - edit mode

        // bradaza stuff
        BradazaAppManager.OnLoggedIn -= BradazaAppManager_OnLoggedIn;
        BradazaAppManager.OnAccountCreated -= BradazaAppManager_OnAccountCreated;
        BradazaAppManager.OnAvatarCreatedForEditing -= BradazaAppManager_OnAvatarCreatedForEditing;
        BradazaAppManager.OnDataStoreUpdated -= BradazaAppManager_OnDataStoreUpdated;
        BradazaAppManager.OnDownloadingAppAvatarsDone -= BradazaAppManager_OnDownloadingAppAvatarsDone;
        BradazaAppManager.OnDownloadingUserAvatarsDone -= BradazaAppManager_OnDownloadingUserAvatarsDone;
        BradazaAppManager.OnForgotPasswordEmailSent -= BradazaAppManager_OnForgotPasswordEmailSent;
        BradazaAppManager.OnItemAddedToFigure -= BradazaAppManager_OnItemAddedToFigure;
        BradazaAppManager.OnWebContentFetchProgress -= BradazaAppManager_OnWebContentFetchProgress;
        DesktopNewAvatarControl.OnAvatarSelected -= DesktopNewAvatarControl_OnAvatarSelected;
        BradazaAppManager.OnItemDoneDownloading -= BradazaAppManager_OnItemDoneDownloading;

        SavePanel_Save.onClick.RemoveListener(this.SavePanel_SaveBtnClicked);
        SavePanel_Cancel.onClick.RemoveListener(this.SavePanel_CancelBtnClicked);
        SavePanel_DontSave.onClick.RemoveListener(this.SavePanel_DontSaveBtnClicked);

        if (LogOutConfirmButton != null)
        {
            LogOutConfirmButton.onClick.RemoveListener(this.LogOutConfirm);
        }
        if (LogOutCancelButton != null)
        {
            LogOutCancelButton.onClick.RemoveListener(this.LogOutCancel);
        }

        if (DeleteDialogConfirmButton != null)
        {
            DeleteDialogConfirmButton.onClick.RemoveListener(this.DeleteConfirmed);
        }
        if (DeleteDialogCancelButton != null)
        {
            DeleteDialogCancelButton.onClick.RemoveListener(this.DeleteCanceled);
        }

        NewAvatar_ScrollRect.onValueChanged.RemoveListener(this.BaseAvatarScrollRectValueChanged);
        NewAvatar_ScrollRect.GetComponent<ScrollRectControl>().OnDragEnd -= this.OnBaseAvatarScrollRectDragEnd;
        NewAvatar_ScrollRect.GetComponent<ScrollRectControl>().OnDragBegin -= this.OnBaseAvatarScrollRectDragBegin;
        NewAvatar_ScrollRect.GetComponent<ScrollRectControl>().OnDragged -= this.OnBaseAvatarScrollRectDragging;

        NetworkDataPanel_OkayButton.onClick.RemoveListener(this.OnNetworkDataPanelButtonPushed);



        SplashScreenButton.onClick.RemoveListener(SplashDone);

        if (compileType == MyAvatarsControl.CompileType.Mobile)
        {
            EditMode_SubCategoryNameScrollContentObject.transform.parent.parent.gameObject.GetComponent<ScrollRectControl>().OnDragged -= this.UIButtonControl_OnDragged;
            EditMode_SubCategoryNameScrollContentObject.transform.parent.parent.gameObject.GetComponent<ScrollRectControl>().OnDragEnd -= this.UIButtonControl_OnDragEnd;
            EditMode_SubCategoryNameScrollContentObject.transform.parent.parent.gameObject.GetComponent<ScrollRectControl>().OnDragBegin -= this.UIButtonControl_OnDragBegin;
            EditMode_SubCategoryNameScrollContentObject.transform.parent.parent.gameObject.GetComponent<ScrollRectControl>().gameObject.GetComponent<ScrollRect>().onValueChanged.RemoveListener(this.ScrollRectValueChanged);


            EditMode_SelectionItemPanel.transform.parent.parent.gameObject.GetComponent<ScrollRectControl>().OnDragged -= this.UIButtonControlItemHolder_OnDragged;
            EditMode_SelectionItemPanel.transform.parent.parent.gameObject.GetComponent<ScrollRectControl>().OnDragEnd -= this.UIButtonControlItemHolder_OnDragEnd;
            EditMode_SelectionItemPanel.transform.parent.parent.gameObject.GetComponent<ScrollRectControl>().OnDragBegin -= this.UIButtonControlItemHolder_OnDragBegin;
            EditMode_SelectionItemPanel.transform.parent.parent.gameObject.GetComponent<ScrollRectControl>().gameObject.GetComponent<ScrollRect>().onValueChanged.RemoveListener(this.ItemHolder_ScrollRectValueChanged);


            //Sidepanel
            SidePanelBtn.onClick.RemoveListener(this.TopPanelSidePanelPullOutButtonPressed);
            SidePanelBlockAllClicksButton.onClick.RemoveListener(this.SidePanelBlockAllClicksButtonPressed);

            SidePanel_Settings_Btn.onClick.RemoveListener(this.SettingsSidePanelClicked);
            SidePanel_MyAvatars_Btn.onClick.RemoveListener(this.MyAvatarSidePanelClicked);
            SidePanel_Logout_Btn.onClick.RemoveListener(this.LogoutSidePanelClicked);

            //SettingsPanel
            GIF_SIZE_SM.onClick.RemoveListener(() => { SettingsGifSizeClicked(GIF_SIZE_SM, SettingsControl.Size.Small); });
            GIF_SIZE_REG.onClick.RemoveListener(() => { SettingsGifSizeClicked(GIF_SIZE_REG, SettingsControl.Size.Regular); });
            GIF_SIZE_LARGE.onClick.RemoveListener(() => { SettingsGifSizeClicked(GIF_SIZE_LARGE, SettingsControl.Size.Large); });

            GIF_QUALITY_LOW.onClick.RemoveListener(() => { SettingsGifQualityClicked(GIF_QUALITY_LOW, SettingsControl.Quality.Low); });
            GIF_QUALITY_MED.onClick.RemoveListener(() => { SettingsGifQualityClicked(GIF_QUALITY_MED, SettingsControl.Quality.Medium); });
            GIF_QUALITY_HIGH.onClick.RemoveListener(() => { SettingsGifQualityClicked(GIF_QUALITY_HIGH, SettingsControl.Quality.High); });

            IMAGE_SIZE_SM.onClick.RemoveListener(() => { SettingsImageSizeClicked(IMAGE_SIZE_SM, SettingsControl.Size.Small); });
            IMAGE_SIZE_REG.onClick.RemoveListener(() => { SettingsImageSizeClicked(IMAGE_SIZE_REG, SettingsControl.Size.Regular); });
            IMAGE_SIZE_LARGE.onClick.RemoveListener(() => { SettingsImageSizeClicked(IMAGE_SIZE_LARGE, SettingsControl.Size.Large); });

            //Filter Buttons
            MyAvatars_AllButton.onClick.RemoveAllListeners();
            MyAvatars_MaleButton.onClick.RemoveAllListeners();
            MyAvatars_FemaleButton.onClick.RemoveAllListeners();

            //AvatarCreation Buttons
            AvatarCreation_MenuSlideButton.onClick.RemoveListener(this.AvatarCreationSlidePanelButtonPressed);

            NewAvatar_AllButton.onClick.RemoveListener(() => { AvatarCreationNewAvatarFilterButtonPressed("ALL"); });
            NewAvatar_FemaleButton.onClick.RemoveListener(() => { AvatarCreationNewAvatarFilterButtonPressed("FEMALE"); });
            NewAvatar_MaleButton.onClick.RemoveListener(() => { AvatarCreationNewAvatarFilterButtonPressed("MALE"); });
        }
        else
        {
            ShareCaptureButton.onClick.RemoveListener(this.SharePanelCaptureButtonPushed);
            ShareToggleAnimationsButton.onClick.RemoveListener(this.SharePanelAnimationButtonPushed);
            ShareToggleBackgroundButton.onClick.RemoveListener(this.SharePanelBackgroundButtonPushed);
            ShareToggleForegroundButton.onClick.RemoveListener(this.SharePanelForegroundButtonPushed);
            ShareControl.OnShareStatusChanged -= this.ShareControl_OnShareStatusChanged;
        }

        PrivacyPolicyOn.onClick.RemoveListener(() => { PrivacyPolicyToggle(true); });
        PrivacyPolicyOff.onClick.RemoveListener(() => { PrivacyPolicyToggle(false); });
    }

    /// <summary>
    /// If the quality level is below 5, it is raised to 5 and the active scene is reloaded. The
    /// reloaded copy's Awake then finds level 5 and skips the reload. The rest of this Awake still
    /// runs, because LoadScene completes on a later frame.
    /// </summary>
    void Awake()
    {
        BradazaAppManager.BaseAvatarEmail = "base@avatars.example";
        int qualLevel = QualitySettings.GetQualityLevel();
        if (qualLevel < 5)
        {
            QualitySettings.SetQualityLevel(5, true);
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
        ToggleNoClickPanel(false);

        uiControl = this;
        // Keeps the player updating while the window is unfocused, so downloads, tweens and
        // callbacks continue in the background.
        Application.runInBackground = true;

        // Needs a UNO_CameraOrbit in the scene, because the state setup and zoom code use
        // cameraOrbit without null checks.
        cameraOrbit = FindObjectOfType<UNO_CameraOrbit>();
    }

    /// <summary>
    /// Waits until the end of the current frame, so the orbit camera is reset and switched off
    /// after the other objects' Start calls have run.
    /// </summary>
    IEnumerator waitAFrame()
    {
        yield return new WaitForEndOfFrame();
        cameraOrbit.ResetCamera(false, false);
        cameraOrbit.on = false;
    }

    void Start()
    {
        // Update reads the cached EventSystem for Enter and Tab handling.
        system = EventSystem.current;

        StartCoroutine(waitAFrame());
        // The share view turns these two effects off and SharePanelExitButtonPushed turns them
        // back on. Start makes sure they begin enabled.
        ThreeDCamera.GetComponent<PostProcessingBehaviour>().profile.chromaticAberration.enabled = true;
        ThreeDCamera.GetComponent<PostProcessingBehaviour>().profile.motionBlur.enabled = true;

        // Hands scene objects to static helper classes. This has to happen before those helpers
        // are used in the NewAvatar and EditAvatar states.
        DesktopNewAvatarControl.NewAvatarParent = NewAvatar_MainNewAvatarObject;
        DesktopViewControl.zoomText = EditMode_ZoomPercentage;

        DesktopUISelectionControl.BodyButton = EditMode_BodyButton.gameObject;
        DesktopUISelectionControl.ShareButton = EditMode_ShareButton.gameObject;
        DesktopUISelectionControl.ClothingButton = EditMode_ClothingButton.gameObject;
        DesktopUISelectionControl.RightSideSelectionMenuParent = EditMode_SelectionItemPanel;

        // The camera pose is recorded only on desktop. ResetRodneyCameraControls restores it.
        if (compileType == MyAvatarsControl.CompileType.Desktop)
        {
            InitialCameraPos = Camera1.transform.localPosition;
            InitialCameraRot = Camera1.transform.localRotation;
        }
        // As AppStateControl's start: the app and web API that StreamingAssets/remoteAPISettings.json
        // names, then the localized texts (the result panel's, a new avatar's name); the splash shows
        // once they are in. The backing field starts as Unknown, so this assignment counts as a change
        // and runs the Splash setup.
        AppStateControl.TryGetCustomRemote(out var remote);
        BradazaAppManager.BaseURL = remote.url;
        // OnJobFinally runs whether or not the app was set. The language fetch is pushed back
        // through Dispatcher.InvokeAsync before touching Unity objects. If the fetch reports
        // failure, CurrentAppState stays Unknown and the Splash setup never runs.
        Auth.SetApp(remote.appId, remote.secret).OnJobFinally += (_) => Dispatcher.InvokeAsync(() =>
            AppLocalizationManager.FetchLanguageContainersFromWeb(ok => { if (ok) CurrentAppState = AppState.Splash; }));

        // The camera's starting height is recorded in Start.
        realOrignalCameraStartY = ThreeDCamera.position.y;

    }

    /// <summary>
    /// Opening the policy hides the language panel. Closing it returns to the login panel with the
    /// language panel shown, so it is meant to be reached from Login.
    /// </summary>
    private void PrivacyPolicyToggle(bool on)
    {
        if (on)
        {
            PrivacyPolicyPanel.PanelOn();
            LanguagePanel.PanelOff();
        }
        else
        {
            LoginPanel.PanelOn();
            LanguagePanel.PanelOn();
        }
    }

    /// <summary>
    /// Every press destroys the current previews first and then rebuilds them with the chosen
    /// filter. An unrecognised key only destroys them. The upper-case keys map to the capitalised
    /// filter names that AppBaseFiguresControl receives.
    /// </summary>
    private void AvatarCreationNewAvatarFilterButtonPressed(string name)
    {
        // destroy the avatars
        AppBaseFiguresControl.DestroyAllAvatars(true);
        switch (name)
        {
            case "ALL":
                // colors
                NewAvatar_AllButton.GetComponentInChildren<Text>().color = NewAvatarSelectedTextColor;
                NewAvatar_FemaleButton.GetComponentInChildren<Text>().color = NewAvatarUnSelectedTextColor;
                NewAvatar_MaleButton.GetComponentInChildren<Text>().color = NewAvatarUnSelectedTextColor;

                // green triangles
                NewAvatar_AllButton.transform.GetChild(1).gameObject.SetActive(true);
                NewAvatar_FemaleButton.transform.GetChild(1).gameObject.SetActive(false);
                NewAvatar_MaleButton.transform.GetChild(1).gameObject.SetActive(false);

                AppBaseFiguresControl.PopulateScrollViewWithBaseAvatars("All");

                break;
            case "FEMALE":
                // colors
                NewAvatar_AllButton.GetComponentInChildren<Text>().color = NewAvatarUnSelectedTextColor;
                NewAvatar_FemaleButton.GetComponentInChildren<Text>().color = NewAvatarSelectedTextColor;
                NewAvatar_MaleButton.GetComponentInChildren<Text>().color = NewAvatarUnSelectedTextColor;

                // green triangles
                NewAvatar_AllButton.transform.GetChild(1).gameObject.SetActive(false);
                NewAvatar_FemaleButton.transform.GetChild(1).gameObject.SetActive(true);
                NewAvatar_MaleButton.transform.GetChild(1).gameObject.SetActive(false);

                AppBaseFiguresControl.PopulateScrollViewWithBaseAvatars("Female");

                break;
            case "MALE":
                // colors
                NewAvatar_AllButton.GetComponentInChildren<Text>().color = NewAvatarUnSelectedTextColor;
                NewAvatar_FemaleButton.GetComponentInChildren<Text>().color = NewAvatarUnSelectedTextColor;
                NewAvatar_MaleButton.GetComponentInChildren<Text>().color = NewAvatarSelectedTextColor;

                // green triangles
                NewAvatar_AllButton.transform.GetChild(1).gameObject.SetActive(false);
                NewAvatar_FemaleButton.transform.GetChild(1).gameObject.SetActive(false);
                NewAvatar_MaleButton.transform.GetChild(1).gameObject.SetActive(true);

                AppBaseFiguresControl.PopulateScrollViewWithBaseAvatars("Male");

                break;
        }
    }

    /// <summary>
    /// The click blocker is activated first, so any tap outside the open panel closes it. The
    /// panel's x position is tweened from -800 to -175 over half a second, and OutBack overshoots
    /// slightly before settling.
    /// </summary>
    private void TopPanelSidePanelPullOutButtonPressed()
    {
        SidePanelBlockAllClicksButton.gameObject.SetActive(true);
        DOVirtual.Float(-800, -175, .5f, SidePanelMove).SetEase(Ease.OutBack);
    }

    private void SidePanelMove(float value)
    {
        SidePanelGameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(value, 0);
    }

    /// <summary>
    /// Plays the reverse tween, from -175 to -800 with InBack. The sidePanelMoving guard drops taps
    /// until SidePanelMoveComplete runs. Settings, MyAvatars and Logout also call this method to
    /// close the panel.
    /// </summary>
    private void SidePanelBlockAllClicksButtonPressed()
    {
        if (!sidePanelMoving)
        {
            sidePanelMoving = true;
            DOVirtual.Float(-175, -800, .5f, SidePanelMove).SetEase(Ease.InBack).OnComplete(SidePanelMoveComplete);
        }
    }

    /// <summary>
    /// Used as a DOVirtual callback. amount is the x anchored position of the share tabs, 650 when
    /// the bottom panel is up and 800 when it is lowered.
    /// </summary>
    public void ExtendSocialSharingTabs(float amount)
    {
        ShareHolder.GetComponent<RectTransform>().anchoredPosition = new Vector2(amount, 0);
    }

    /// <summary>
    /// Greys the button whose index equals oneToUse and whitens all the others. For example,
    /// oneToUse 1 gives white, grey, white. The callers pass an enum value cast to int, so the
    /// enum's numeric values must follow the array order. A value outside 0 to 2 leaves all three
    /// white.
    /// </summary>
    private void SetButtonsWithValue(Button[] buttons, int oneToUse)
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            if (i == oneToUse)
                buttons[i].image.color = new Color(.5f, .5f, .5f, 1f);
            else
                buttons[i].image.color = Color.white;
        }
    }

    /// <summary>
    /// The setting is stored first and the highlight is then read back from SettingsControl, so the
    /// buttons always show the stored value.
    /// </summary>
    private void SettingsGifSizeClicked(Button clickedButton, SettingsControl.Size size)
    {
        SettingsControl.VideoSize = size;
        SetButtonsWithValue(new Button[] { GIF_SIZE_SM, GIF_SIZE_REG, GIF_SIZE_LARGE }, (int)SettingsControl.VideoSize);
    }
    private void SettingsGifQualityClicked(Button clickedButton, SettingsControl.Quality quality)
    {
        SettingsControl.VideoQuality = quality;
        SetButtonsWithValue(new Button[] { GIF_QUALITY_LOW, GIF_QUALITY_MED, GIF_QUALITY_HIGH }, (int)SettingsControl.VideoQuality);
    }

    private void SettingsImageSizeClicked(Button clickedButton, SettingsControl.Size size)
    {
        SettingsControl.ImageSize = size;
        SetButtonsWithValue(new Button[] { IMAGE_SIZE_SM, IMAGE_SIZE_REG, IMAGE_SIZE_LARGE }, (int)SettingsControl.ImageSize);
    }

    private void MyAvatarsFilterButtonPressed(string name)
    {
        // every time we change the filter, reset the scroll rect to the deafult postion
        MyAvatars_ScrollRectContentObject.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

        // Each branch deletes the existing avatar buttons, records the filter in
        // MyAvatarsControl.currentFilter and rebuilds the list with it. An unknown key only resets
        // the scroll position.
        switch (name)
        {
            case "ALL":
                // colors
                MyAvatars_AllButton.GetComponentInChildren<Text>().color = SelectedTextColor;
                MyAvatars_FemaleButton.GetComponentInChildren<Text>().color = UnSelectedTextColor;
                MyAvatars_MaleButton.GetComponentInChildren<Text>().color = UnSelectedTextColor;

                MyAvatarsControl.DeleteAllAndUnsubscribeButtons();
                MyAvatarsControl.currentFilter = MyAvatarsControl.MyAvatarsFilterType.All;
                MyAvatarsControl.SetUpMyAvatars(MyAvatars_ScrollRectContentObject.gameObject, MyAvatarsControl.MyAvatarsFilterType.All, compileType);
                break;
            case "FEMALE":
                // colors
                MyAvatars_AllButton.GetComponentInChildren<Text>().color = UnSelectedTextColor;
                MyAvatars_FemaleButton.GetComponentInChildren<Text>().color = SelectedTextColor;
                MyAvatars_MaleButton.GetComponentInChildren<Text>().color = UnSelectedTextColor;

                MyAvatarsControl.DeleteAllAndUnsubscribeButtons();
                MyAvatarsControl.currentFilter = MyAvatarsControl.MyAvatarsFilterType.Female;
                MyAvatarsControl.SetUpMyAvatars(MyAvatars_ScrollRectContentObject.gameObject, MyAvatarsControl.MyAvatarsFilterType.Female, compileType);
                break;
            case "MALE":
                // colors
                MyAvatars_AllButton.GetComponentInChildren<Text>().color = UnSelectedTextColor;
                MyAvatars_FemaleButton.GetComponentInChildren<Text>().color = UnSelectedTextColor;
                MyAvatars_MaleButton.GetComponentInChildren<Text>().color = SelectedTextColor;

                MyAvatarsControl.DeleteAllAndUnsubscribeButtons();
                MyAvatarsControl.currentFilter = MyAvatarsControl.MyAvatarsFilterType.Male;
                MyAvatarsControl.SetUpMyAvatars(MyAvatars_ScrollRectContentObject.gameObject, MyAvatarsControl.MyAvatarsFilterType.Male, compileType);
                break;

        }
    }

    /// <summary>
    /// Capturing blocks input and shows loading. Done hides only the loading panel; the input
    /// blocker is cleared when NotStarted arrives, because ToggleNoClickPanel(false) also hides
    /// loading.
    /// </summary>
    private void ShareControl_OnShareStatusChanged(ShareControl.ShareStatus status)
    {
        switch (status)
        {
            case ShareControl.ShareStatus.NotStarted:
                ToggleNoClickPanel(false);
                break;
            case ShareControl.ShareStatus.Capturing:
                ToggleNoClickPanel(true);
                LoadingPanel.On();
                break;
            case ShareControl.ShareStatus.Processing:
                break;
            case ShareControl.ShareStatus.Uploading:
                break;
            case ShareControl.ShareStatus.Done:
                LoadingPanel.Off();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Undoes EditMode_ShareButtonClicked step by step: background, root motion, pose, expression,
    /// photoshoot cameras, spinner, post-processing, viewer flag, toggled objects and orbit camera.
    /// Both photoshoot objects are reset, whichever one was in use.
    /// </summary>
    private void SharePanelExitButtonPushed()
    {
        BackgroundForegroundCTRL.ResetBackground();

        BradazaAppManager.GetCurrentAvatarItemGameObject().GetComponent<Animator>().applyRootMotion = true;

        // Reads the expression of the photoshoot entry currently shown for the avatar's gender. A
        // non-empty guid names a blend shape on the base figure's first mesh, and that blend
        // shape's weight is set back to 0.
        string guid = string.Empty;
        if (BradazaAppManager.IsMale())
        {
            AnimationPoseControl.ResetAnimationPoseUsed(AnimationPoseControl.Gender.Male);
            guid = photoShootObjectMale.photoshoot[photoShootObjectMale.photoId].expressionGuid;
        }
        else
        {
            AnimationPoseControl.ResetAnimationPoseUsed(AnimationPoseControl.Gender.Female);
            guid = photoShootObjectFemale.photoshoot[photoShootObjectFemale.photoId].expressionGuid;
        }

        if(guid != string.Empty)
        {
            var avatarItem = BradazaAppManager.GetCurrentAvatarItemGameObject().GetComponent<AvatarItem>();
            var skinnedMeshRendererTemp = avatarItem.BodyManager.BaseFigure.Meshes.Values.First().GetComponent<SkinnedMeshRenderer>();
            skinnedMeshRendererTemp.SetBlendShapeWeight(skinnedMeshRendererTemp.sharedMesh.GetBlendShapeIndex(guid), 0);
        }


        photoShootObjectMale.on = false;
        photoShootObjectFemale.on = false;

        photoShootObjectMale.camTarget = null;
        photoShootObjectFemale.camTarget = null;

        // Restores the field of view that sharing narrowed to 15.
        photoShootObjectMale.cam.fieldOfView = 40f;
        photoShootObjectFemale.cam.fieldOfView = 40f;

        Camera.main.transform.localEulerAngles = Vector3.zero;

        AvatarSpinner.GetComponent<UNO_ObjectTumble>().enabled = true;

        ReadyRoomCamera.GetComponent<PostProcessingBehaviour>().enabled = true;

        ToggleViewerState(false);

        EditModePanel.PanelOn();



        // The spinner is set to the same pose used on entry, turned 180 degrees around y with its
        // child zeroed.
        AvatarSpinner.transform.localEulerAngles = new Vector3(0, 180, 0);
        AvatarSpinner.transform.GetChild(0).localEulerAngles = new Vector3(0, 0, 0);
        AvatarSpinner.transform.GetChild(0).localPosition = new Vector3(0, 0, 0);

        photoShootObjectMale.animatorController = null;
        photoShootObjectFemale.animatorController = null;

        // A second flip returns each object to the state it had before sharing.
        foreach (GameObject obj in ThingsToToggleForShare)
        {
            obj.SetActive(!obj.activeSelf);
        }

        ThreeDCamera.GetComponent<PostProcessingBehaviour>().profile.chromaticAberration.enabled = true;
        ThreeDCamera.GetComponent<PostProcessingBehaviour>().profile.motionBlur.enabled = true;

        // The orbit camera is turned back on, and BradazaRandomEyesControl.Restart resumes the eye
        // motion that sharing stopped.
        cameraOrbit.on = true;
        cameraOrbit.ResetCamera(false, false);
        BradazaRandomEyesControl.Restart();
    }

    private void SharePanelCaptureButtonPushed()
    {
        ShareControl.ShareIt();
    }

    private void SharePanelAnimationButtonPushed()
    {
        // Advances the photoshoot of the avatar's gender to its next entry.
        if (BradazaAppManager.IsMale())
            photoShootObjectMale.Next();
        else
            photoShootObjectFemale.Next();
    }

    private void SharePanelForegroundButtonPushed()
    {
        BackgroundForegroundCTRL.GoNextForeground();
    }

    private void SharePanelBackgroundButtonPushed()
    {
        BackgroundForegroundCTRL.GoNextBackground();
    }

    /// <summary>
    /// Shows settings only if the list page is open. It swaps the title texts, hides the filter
    /// tabs and avatar list, repaints the three option groups from SettingsControl and then closes
    /// the side panel.
    /// </summary>
    private void SettingsSidePanelClicked()
    {
		Debug.Log("Settings button clicked");
        if (!isInSettingsPanel)
        {
            SecretSettingsPanel.SetActive(true);
            //change text
            Settings_TextObject.SetActive(true);
            MyAvatars_TextObject.SetActive(false);
            TopPanel_NewAvatarButtonObject.SetActive(false);
            //and colour
            SidePanel_Settings_Btn.GetComponentInChildren<Text>().color = Color.white;
            SidePanel_MyAvatars_Btn.GetComponentInChildren<Text>().color = new Color(.43f, .43f, .43f, 1f);
            //SET FILTER BUTTONS
            MyAvatars_AllButton.transform.parent.gameObject.SetActive(false);
			//Turn of avatar selection menu
			AvatarSelectionScrollViewObject.SetActive(false);

            Settings_PanelObject.SetActive(true);
            isInSettingsPanel = true;
            SetButtonsWithValue(new Button[] { GIF_SIZE_SM, GIF_SIZE_REG, GIF_SIZE_LARGE }, (int)SettingsControl.VideoSize);
            SetButtonsWithValue(new Button[] { GIF_QUALITY_LOW, GIF_QUALITY_MED, GIF_QUALITY_HIGH }, (int)SettingsControl.VideoQuality);
            SetButtonsWithValue(new Button[] { IMAGE_SIZE_SM, IMAGE_SIZE_REG, IMAGE_SIZE_LARGE }, (int)SettingsControl.ImageSize);


            SidePanelBlockAllClicksButtonPressed(); 
        }
    }

    /// <summary>
    /// The reverse of SettingsSidePanelClicked. It also scrolls the avatar list back to the top
    /// before closing the side panel.
    /// </summary>
    private void MyAvatarSidePanelClicked()
    {
        if (isInSettingsPanel)
        {
            SecretSettingsPanel.SetActive(false);
            //change text
            Settings_TextObject.SetActive(false);
            MyAvatars_TextObject.SetActive(true);
            TopPanel_NewAvatarButtonObject.SetActive(true);
            //and colour
            SidePanel_Settings_Btn.GetComponentInChildren<Text>().color = new Color(.43f, .43f, .43f, 1f);
            SidePanel_MyAvatars_Btn.GetComponentInChildren<Text>().color = Color.white;
            //SET FILTER BUTTONS
            MyAvatars_AllButton.transform.parent.gameObject.SetActive(true);
            //Turn ON avatar selection menu
            AvatarSelectionScrollViewObject.SetActive(true);

            Settings_PanelObject.SetActive(false);
            isInSettingsPanel = false;
            MyAvatars_ScrollRectContentObject.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            SidePanelBlockAllClicksButtonPressed();
        }
    }

    /// <summary>
    /// First closes the side panel, leaving settings through MyAvatarSidePanelClicked if needed. It
    /// then reuses BackButtonPushed, which opens the logout dialog in MyAvatars or NewAvatar.
    /// </summary>
    private void LogoutSidePanelClicked()
    {
        if (isInSettingsPanel)
        {
            MyAvatarSidePanelClicked();
        }
        else
        {
            SidePanelBlockAllClicksButtonPressed();
        }
        BackButtonPushed();
    }

    /// <summary>
    /// OnComplete target of the close tween. It re-enables taps and removes the full-screen blocker
    /// button.
    /// </summary>
    private void SidePanelMoveComplete()
    {
        sidePanelMoving = false;
        SidePanelBlockAllClicksButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// OnComplete target of both slide tweens. It ends the slide and releases the input blocker
    /// that the press turned on.
    /// </summary>
    private void AvatarCreationBottomPanelMovingStopped()
    {
        isMoving = false;
        ToggleNoClickPanel(false);
    }

    private void AvatarCreationTopPanelMove(float amount)
    {
        AvatarCreation_TopPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, amount);
    }

    private void AvatarCreationSlidePanelMove(float amount)
    {
        AvatarCreation_SlidePanelObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, amount);
    }

    private void AvatarCreationCameraOrbitUpdateDistanceZoom(float amount)
    {
    }

    private void AvatarCreationCameraOrbitUpdatePosZoom(float amount)
    {
    }

    /// <summary>
    /// Toggles the mobile editing panels. Lowering takes 0.75 s: the slide panel moves from y -650
    /// to -1150, the top panel from 0 to 200 and the share tabs from 650 to 800. Raising uses the
    /// reversed values over 0.75 * 0.66 = 0.495 s. Input is blocked until the slide panel's tween
    /// completes.
    /// </summary>
    private void AvatarCreationSlidePanelButtonPressed()
    {
        float timeAmount = .75f;
        if (!isMoving)
        {
            isMoving = true;


            if (isDown)
            {
                timeAmount *= .66f;
                ToggleNoClickPanel(true);
                DOVirtual.Float(-1150, -650, timeAmount, AvatarCreationSlidePanelMove).SetEase(Ease.OutBack).OnComplete(AvatarCreationBottomPanelMovingStopped);


                DOVirtual.Float(200, 0, timeAmount, AvatarCreationTopPanelMove).SetEase(Ease.OutBack);

                this.isDown = false;

                if (MobileUISelectionControl.areShareTabsAvailable)
                {
                    DOVirtual.Float(800, 650, timeAmount, ExtendSocialSharingTabs).SetEase(Ease.OutBack);
                }
            }
            else
            {
                ToggleNoClickPanel(true);
                DOVirtual.Float(-650, -1150, timeAmount, AvatarCreationSlidePanelMove).SetEase(Ease.InBack).OnComplete(AvatarCreationBottomPanelMovingStopped);

                DOVirtual.Float(0, 200, timeAmount, AvatarCreationTopPanelMove).SetEase(Ease.InBack);

                this.isDown = true;

                if (MobileUISelectionControl.areShareTabsAvailable)
                {
                    DOVirtual.Float(650, 800, timeAmount, ExtendSocialSharingTabs).SetEase(Ease.InBack);
                }
            }
        }
    }


    #region ScrollRects

    /// <summary>
    /// Each carousel event is forwarded to the helper of the current build type, which owns the
    /// base-avatar carousel.
    /// </summary>
    private void OnBaseAvatarScrollRectDragging()
    {
        if(compileType == MyAvatarsControl.CompileType.Mobile)
        {
            AppBaseFiguresControl.OnScrolling();
        }
        else
        {
            DesktopNewAvatarControl.OnScrolling();
        }
    }

    private void OnBaseAvatarScrollRectDragBegin()
    {

        if (compileType == MyAvatarsControl.CompileType.Mobile)
        {
            AppBaseFiguresControl.OnScrollBegin();
        }
        else
        {
            DesktopNewAvatarControl.OnScrollBegin();
        }
    }

    private void OnBaseAvatarScrollRectDragEnd()
    {
        if (compileType == MyAvatarsControl.CompileType.Mobile)
        {
            AppBaseFiguresControl.OnScollEnd();
        }
        else
        {
            DesktopNewAvatarControl.OnScollEnd();
        }

    }

    /// <summary>
    /// The ScrollRect reports its normalized position. Only the horizontal part, from 0 to 1, is
    /// passed on.
    /// </summary>
    private void BaseAvatarScrollRectValueChanged(Vector2 value)
    {
        if (compileType == MyAvatarsControl.CompileType.Mobile)
        {
            AppBaseFiguresControl.OnScrollMoved(value.x);
        }
        else
        {
            DesktopNewAvatarControl.OnScrollMoved(value.x);
        }
    }

    /// <summary>
    /// The scroll value is ignored. The helper is given the item strip's content object and works
    /// from that.
    /// </summary>
    private void ItemHolder_ScrollRectValueChanged(Vector2 value)
    {
        MobileUISelectionControl.ScrollRectIsBeingDragged(EditMode_SelectionItemPanel, MobileUISelectionControl.SelectionType.Item);
    }

    private void ScrollRectValueChanged(Vector2 value)
    {
        MobileUISelectionControl.ScrollRectIsBeingDragged(EditMode_SubCategoryNameScrollContentObject, MobileUISelectionControl.SelectionType.SubMenuOption);
    }

    // the menu selection item holder
    private void UIButtonControl_OnDragged()
    {
    }

    /// <summary>
    /// Drag begin and drag end on the sub-category strip are forwarded to MobileUISelectionControl.
    /// At the end, the item panel is passed as well.
    /// </summary>
    private void UIButtonControl_OnDragBegin()
    {
        MobileUISelectionControl.ScrollBegan(EditMode_SubCategoryNameScrollContentObject, MobileUISelectionControl.SelectionType.SubMenuOption);
    }

    private void UIButtonControl_OnDragEnd()
    {
        MobileUISelectionControl.ScrollEnded(EditMode_SubCategoryNameScrollContentObject, EditMode_SelectionItemPanel, MobileUISelectionControl.SelectionType.SubMenuOption);
    }
    // - the menu selection item holder

    // the menu selection item holder
    private void UIButtonControlItemHolder_OnDragged()
    {
    }

    private void UIButtonControlItemHolder_OnDragBegin()
    {
        MobileUISelectionControl.ScrollBegan(EditMode_SelectionItemPanel, MobileUISelectionControl.SelectionType.Item);
    }

    /// <summary>
    /// On the item strip, the item panel is passed as both the scrolled strip and the panel
    /// argument.
    /// </summary>
    private void UIButtonControlItemHolder_OnDragEnd()
    {
        MobileUISelectionControl.ScrollEnded(EditMode_SelectionItemPanel, EditMode_SelectionItemPanel, MobileUISelectionControl.SelectionType.Item);
    }
    #endregion

    private void BradazaAppManager_OnWebContentFetchProgress(int current, int total)
    {
        // Content fetching fills the first half of the bar and the morph download fills the
        // second. For example, item 3 of 10 gives 0.15, and a morph job at 0.4 gives 0.5 + 0.2 =
        // 0.7. The pose download does not move the bar.
        float contentShare = .5f;
        DownloadContentControl.SetProgress((float)current / total * contentShare);
        Debug.Log("Current: " + current + " with total: " + total);
        // For integers this is current >= total, so the morph download starts once the last
        // content item is reported. Poses download once morphs end, and the data store is updated
        // once poses end.
        if (current > total - 1)
        {
            Debug.Log("Updating Morphs now");
            // These handlers run whether morphs and poses succeed or fail, so the data store
            // update always happens and the chain that leads to the avatar lists starts.
            ApiJobNoResult morphJob = Catalog.DownloadAllAssetsOfType(SchematicType.MorphableItem, null);
            morphJob.OnJobProgress += (Job job) =>
            {
                DownloadContentControl.SetProgress(.5f + job.progress * .5f);
            };
            morphJob.OnJobFinally += (Job job) =>
            {
                ApiJobNoResult nextJob = Catalog.DownloadAllAssetsOfType(SchematicType.PoseItem, null);
                nextJob.OnJobFinally += (Job finishedJob) =>
                {
                    BradazaAppManager.UpdateDataStore();
                };
            };
        }
    }

    /// <summary>
    /// Releases the blocker turned on while the item was added. Random.Range(0, 2) returns 0 or 1,
    /// so about half of the additions play a reaction 0.11 s later. success is only logged.
    /// </summary>
    private void BradazaAppManager_OnItemAddedToFigure(bool success)
    {
        ToggleNoClickPanel(false);
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            WaitControl.WaitFor(.11f, RunReactiveAnimation);
        }
        Debug.Log("Added item to figure: " + success);
    }

    /// <summary>
    /// Runs only on desktop while Clothing is the current category. Headwear and Hair share one
    /// response, and any other sub-category plays nothing.
    /// </summary>
    private void RunReactiveAnimation()
    {
        if (compileType == MyAvatarsControl.CompileType.Desktop && DesktopUISelectionControl.currentCatType == BradazaImplementationEnums.Categories.Clothing)
        {
            switch (DesktopUISelectionControl.currentSubCatType)
            {
                case BradazaImplementationEnums.SubCategories.Headwear:
                case BradazaImplementationEnums.SubCategories.Hair:
                    AnimationPoseControl.RunResponseAnimation(AnimationPoseControl.HeadwearString);
                    break;
                case BradazaImplementationEnums.SubCategories.Tops:
                    AnimationPoseControl.RunResponseAnimation(AnimationPoseControl.TopString);
                    break;
                case BradazaImplementationEnums.SubCategories.Arms:
                    AnimationPoseControl.RunResponseAnimation(AnimationPoseControl.ArmwearString);
                    break;
                case BradazaImplementationEnums.SubCategories.Bottoms:
                    AnimationPoseControl.RunResponseAnimation(AnimationPoseControl.BottomString);
                    break;
                case BradazaImplementationEnums.SubCategories.Footwear:
                    AnimationPoseControl.RunResponseAnimation(AnimationPoseControl.FootwearString);
                    break;
            }
        }
    }

    /// <summary>
    /// Unblocks input and shows the server message on the result panel, whether the request
    /// succeeded or failed.
    /// </summary>
    private void BradazaAppManager_OnForgotPasswordEmailSent(string message, bool success)
    {
        ToggleNoClickPanel(false);
        ShowNetworkDataPanel(message, success);
    }

    /// <summary>
    /// The last link of the post-login chain. An account with no saved avatars goes straight to
    /// NewAvatar.
    /// </summary>
    private void BradazaAppManager_OnDownloadingUserAvatarsDone(List<CatalogEntry> userAvatars)
    {
        Debug.Log("Going to MyAvatars state");
        if (userAvatars.Count < 1)
        {
            CurrentAppState = AppState.NewAvatar;
        }
        else
        {
            CurrentAppState = AppState.MyAvatars;
        }
    }

    /// <summary>
    /// The app avatar list is only logged here; its arrival triggers the request for the user's own
    /// avatars.
    /// </summary>
    private void BradazaAppManager_OnDownloadingAppAvatarsDone(List<CatalogEntry> appAvatars)
    {
        Debug.Log("App Avatar Count: " + appAvatars.Count);
        BradazaAppManager.CallForUserAvatars(true);
    }

    /// <summary>
    /// Fires after the pose download at the end of ContentInstall. It starts the avatar list
    /// requests.
    /// </summary>
    private void BradazaAppManager_OnDataStoreUpdated()
    {
        BradazaAppManager.CallForAppAvatars(true);
    }

    /// <summary>
    /// On success, the avatar is placed at the spinner's origin. Because SetParent is called with
    /// worldPositionStays false, the zeroed local values are kept under the new parent. It then
    /// becomes the current avatar for the manager and the camera. Entering EditAvatar clears the
    /// blocker in its setup; if edit mode is already active, the blocker is cleared here.
    /// </summary>
    private void BradazaAppManager_OnAvatarCreatedForEditing(string message, bool success, GameObject Avatar)
    {
        if (success)
        {
            Debug.LogError("Got Here");
            ToggleNoClickPanel(true);
            Avatar.transform.localPosition = Vector3.zero;
            Avatar.transform.localEulerAngles = Vector3.zero;
            Avatar.transform.SetParent(AvatarSpinner.transform, false);

            BradazaAppManager.SetCurrentAvatarItem(Avatar);
            // The save's thumbnail frames the head of the camera manager's avatar.
            VRSingleton<CameraManager>.Instance.SetCurrentAvatar(Avatar);
            if (CurrentAppState != AppState.EditAvatar)
            {
                CurrentAppState = AppState.EditAvatar;
            }
            else
            {
                ToggleNoClickPanel(false);
            }
            // The particles play only for a successful load, in both branches above.
            SaveParticles.GetComponent<ParticleSystem>().Play();
        }
        else
        {
            ToggleNoClickPanel(false);
        }
    }

    private void BradazaAppManager_OnAccountCreated(string message, bool success)
    {
        ToggleNoClickPanel(false);
        ShowNetworkDataPanel(message, success);
    }

    /// <summary>
    /// On success, the username field is saved as SavedEmail only when it is new or differs from
    /// the stored value. The blocker stays on until the ContentInstall setup turns it off. On
    /// failure, the message is shown and input is released.
    /// </summary>
    private void BradazaAppManager_OnLoggedIn(string message, bool success)
    {
        if (success)
        {
            if (PlayerPrefs.HasKey("SavedEmail"))
            {
                string savedMail = PlayerPrefs.GetString("SavedEmail");
                if (savedMail != Login_UsernameInput.text)
                {
                    PlayerPrefs.SetString("SavedEmail", Login_UsernameInput.text);
                    PlayerPrefs.Save();
                }
            }
            else
            {
                PlayerPrefs.SetString("SavedEmail", Login_UsernameInput.text);
                PlayerPrefs.Save();
            }

            if (compileType == MyAvatarsControl.CompileType.Mobile)
            {
                SidePanelNameObject.text = Login_UsernameInput.text;
            }
            CurrentAppState = AppState.ContentInstall;
        }
        else
        {
            ToggleNoClickPanel(false);
            ShowNetworkDataPanel(message, success);
        }
    }

    // the whole saving process
    public void TakePhoto()
    {
        Action OnLoadedPhoto = () =>
        {
            CurrentAppState = AppState.MyAvatars;
        };
        BradazaAppManager.SaveCurrentAvatar(true, OnLoadedPhoto);
    }
    
    /// <summary>
    /// Stops the eye motion, blocks input and plays the particles. TakePhoto runs 0.75 s later,
    /// after the particles have started.
    /// </summary>
    private void SavePanel_SaveBtnClicked()
    {
        BradazaRandomEyesControl.Stop();
        ToggleNoClickPanel(true);
        SaveParticles.GetComponent<ParticleSystem>().Play();

        WaitControl.WaitFor(0.75f, TakePhoto);
    }

    public float realOrignalCameraStartY = 0f;

    /// <summary>
    /// Closing the save dialog returns to the edit panel without changing state.
    /// </summary>
    private void SavePanel_CancelBtnClicked()
    {
        EditModePanel.PanelOn();
    }

    /// <summary>
    /// Discards the edited avatar object and leaves edit mode. With no saved avatars the app goes
    /// to NewAvatar, otherwise to MyAvatars. ShowSaveDialog also uses this as its no-changes path.
    /// </summary>
    private void SavePanel_DontSaveBtnClicked()
    {
        BradazaRandomEyesControl.Stop();
        GameObject curAvatar = BradazaAppManager.GetCurrentAvatarItemGameObject();
        if(curAvatar != null)
        {
            Destroy(curAvatar);
        }
        if (BradazaAppManager.GetUserAvatars().Count < 1)
        {
            CurrentAppState = AppState.NewAvatar;
        }
        else
        {
            CurrentAppState = AppState.MyAvatars;
        }
    }

    private void EditMode_ZoomOutButtonClicked()
    {
        DesktopViewControl.ZoomOutClicked();
    }

    private void EditMode_ZoomInButtonClicked()
    {
        DesktopViewControl.ZoomInClicked();
    }

    private void EditMode_OverallRandomButtonClicked()
    {
        if(compileType == MyAvatarsControl.CompileType.Desktop)
        {
            DesktopUISelectionControl.OverallRandomButtonClicked();
        }
        else
        {
            MobileUISelectionControl.RandomButtonClicked();
        }
    }

    /// <summary>
    /// The mobile version is given both strips, so its selection UI can be refreshed after the
    /// undo.
    /// </summary>
    private void EditMode_UndoButtonClicked()
    {
        if(compileType == MyAvatarsControl.CompileType.Desktop)
        {
            DesktopUISelectionControl.UndoClicked();
        }
        else
        {
            MobileUISelectionControl.UndoPressed(EditMode_SelectionItemPanel, EditMode_SubCategoryNameScrollContentObject);
        }
    }

    private void EditMode_RedoButtonClicked()
    {
        if (compileType == MyAvatarsControl.CompileType.Desktop)
        {
            DesktopUISelectionControl.RedoClicked();
        }
        else
        {
            MobileUISelectionControl.RedoPressed(EditMode_SelectionItemPanel, EditMode_SubCategoryNameScrollContentObject);
        }
    }

    public static void TurnUndoOn(bool on)
    {
        // Without the desktop screen (the VRChat flow) there is no undo button to switch.
        if (uiControl == null) return;
        if (on)
        {
            // The icon in child 0 is dimmed to half alpha and the button is made non-interactive
            // when undo is unavailable.
            uiControl.EditMode_UndoButton.transform.GetChild(0).GetComponent<Image>().color = new Color(1, 1, 1, 1);
            uiControl.EditMode_UndoButton.interactable = true;
        }
        else
        {
            uiControl.EditMode_UndoButton.transform.GetChild(0).GetComponent<Image>().color = new Color(1, 1, 1, .5f);
            uiControl.EditMode_UndoButton.interactable = false;
        }
    }
    public static void TurnRedoOn(bool on)
    {
        // Without the desktop screen (the VRChat flow) there is no redo button to switch.
        if (uiControl == null) return;
        if (on)
        {
            // Same as TurnUndoOn, applied to the redo button.
            uiControl.EditMode_RedoButton.transform.GetChild(0).GetComponent<Image>().color = new Color(1, 1, 1, 1);
            uiControl.EditMode_RedoButton.interactable = true;
        }
        else
        {
            uiControl.EditMode_RedoButton.transform.GetChild(0).GetComponent<Image>().color = new Color(1, 1, 1, .5f);
            uiControl.EditMode_RedoButton.interactable = false;
        }
    }

    /// <summary>
    /// Desktop enters the photoshoot view: it stops the orbit camera and spinner, disables root
    /// motion and post-processing, flips ThingsToToggleForShare and starts the photoshoot for the
    /// avatar's gender. SharePanelExitButtonPushed reverses each of these steps. Mobile instead
    /// opens the Share category in the selection strips.
    /// </summary>
    private void EditMode_ShareButtonClicked()
    {

        //Turn mobile version off
        if (compileType == MyAvatarsControl.CompileType.Desktop)
        {
            cameraOrbit.on = false;
            SharePanel.PanelOn();

            GunterShareName.text = BradazaAppManager.GetCurretnAvatarItemName();

            BradazaAppManager.GetCurrentAvatarItemGameObject().GetComponent<Animator>().applyRootMotion = false;

            AvatarSpinner.GetComponent<UNO_ObjectTumble>().enabled = false;

            AvatarSpinner.transform.localEulerAngles = new Vector3(0, 180, 0);
            AvatarSpinner.transform.GetChild(0).localEulerAngles = new Vector3(0, 0, 0);
            AvatarSpinner.transform.GetChild(0).localPosition = new Vector3(0, 0, 0);

            ReadyRoomCamera.GetComponent<PostProcessingBehaviour>().enabled = false;

            foreach (GameObject obj in ThingsToToggleForShare)
            {
                obj.SetActive(!obj.activeSelf);
            }

            ToggleViewerState(true);

            if (BradazaAppManager.IsMale())
            {
                photoShootObjectMale.on = true;
                // The camera target is the first transform whose lowercased name contains
                // "chestlower". It is null if the avatar has no such bone.
                photoShootObjectMale.camTarget = BradazaAppManager.GetCurrentAvatarItemGameObject().GetComponentsInChildren<Transform>().Where(a => a.name.ToLower().Contains("chestlower")).FirstOrDefault();
                photoShootObjectMale.Next();
                photoShootObjectMale.cam.fieldOfView = 15f;
            }
            else
            {
                photoShootObjectFemale.on = true;
                photoShootObjectFemale.camTarget = BradazaAppManager.GetCurrentAvatarItemGameObject().GetComponentsInChildren<Transform>().Where(a => a.name.ToLower().Contains("chestlower")).FirstOrDefault();
                photoShootObjectFemale.Next();
                photoShootObjectFemale.cam.fieldOfView = 15f;
            }

            BackgroundForegroundCTRL.GoNextBackground();

            // The photoshoot gets the avatar's Animator after Next has run. The exit path sets it
            // back to null.
            if (BradazaAppManager.IsMale())
            {
                photoShootObjectMale.animatorController = BradazaAppManager.GetCurrentAvatarItemGameObject().GetComponent<Animator>();
            }
            else
            {
                photoShootObjectFemale.animatorController = BradazaAppManager.GetCurrentAvatarItemGameObject().GetComponent<Animator>();
            }

            ThreeDCamera.GetComponent<PostProcessingBehaviour>().profile.chromaticAberration.enabled = false;
            ThreeDCamera.GetComponent<PostProcessingBehaviour>().profile.motionBlur.enabled = false;
            BradazaRandomEyesControl.Stop();
        }
        else
        {
            MobileUISelectionControl.CreateSelectionSubCategoryAndAddToRect(EditMode_SubCategoryNameScrollContentObject, EditMode_SelectionItemPanel, BradazaImplementationEnums.Categories.Share);
        }
       


    }

    private void EditMode_BodyButtonClicked()
    {
        if(compileType == MyAvatarsControl.CompileType.Desktop)
        {
            DesktopUISelectionControl.PopulateSelectionSubMenuButtons(EditMode_SubCategoryNameScrollContentObject, BradazaImplementationEnums.Categories.Body);
        }
        else
        {
            MobileUISelectionControl.CreateSelectionSubCategoryAndAddToRect(EditMode_SubCategoryNameScrollContentObject, EditMode_SelectionItemPanel, BradazaImplementationEnums.Categories.Body);
        }
    }

    private void EditMode_ClothingButtonClicked()
    {
        if (compileType == MyAvatarsControl.CompileType.Desktop)
        {
            DesktopUISelectionControl.PopulateSelectionSubMenuButtons(EditMode_SubCategoryNameScrollContentObject, BradazaImplementationEnums.Categories.Clothing);
        }
        else
        {
            MobileUISelectionControl.CreateSelectionSubCategoryAndAddToRect(EditMode_SubCategoryNameScrollContentObject, EditMode_SelectionItemPanel, BradazaImplementationEnums.Categories.Clothing);
        }
    }

    /// <summary>
    /// Hooked to onEndEdit, so the name is stored once editing ends, not on every keystroke.
    /// </summary>
    private void EditMode_AvatarNameChanged(string name)
    {
        BradazaAppManager.SetCurrentAvatarName(name);
    }

    /// <summary>
    /// Hides the back button while exporting. RPOExportControl_OnExportDone shows it again.
    /// </summary>
    private void EditMode_ExportButtonClicked()
    {
        ExportControl.SetActive(true);
        BackButton_BackButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Updates the spinner immediately and stores the choice in SettingsControl as well.
    /// </summary>
    private void EditMode_AutoSpinToggleClicked(bool value)
    {
        AvatarSpinner.GetComponent<UNO_ObjectTumble>().autoSpin = value;
        SettingsControl.AutoSpin = value;
    }

    private void BradazaAppManager_OnItemDoneDownloading(string guid)
    {
        DesktopUISelectionControl.ItemDoneDownloading(guid);
    }

    /// <summary>
    /// percentage scales the bar's x axis, so it is expected to run from 0 to 1. For example, 0.25
    /// draws a quarter-width bar. ToggleNoClickPanel(false) hides the bar and resets it to 0.
    /// </summary>
    public void UpdateAvatarDownloadUI(float percentage, bool on)
    {
        LoadingProgressParent.SetActive(on);
        LoadingBar.localScale = new Vector3(percentage, 1, 1);
    }

    /// <summary>
    /// Three paths lead to edit mode. Mobile with images asks the server to build the avatar, and
    /// the result arrives in BradazaAppManager_OnAvatarCreatedForEditing. Desktop downloads the
    /// avatar's assets with a progress bar and builds the avatar when the completion flag arrives.
    /// Mobile 3D reuses the selected preview object directly.
    /// </summary>
    public void NewAvatar_NewAvatarSelected()
    {
        ToggleNoClickPanel(true);
        if(compileType == MyAvatarsControl.CompileType.Mobile && AppBaseFiguresControl.useImages)
        {
            BradazaAppManager.EditAvatar(AppBaseFiguresControl.SelectedAvatarId);
            AppBaseFiguresControl.DestroyAllAvatars(true);
        }
        else if(compileType == MyAvatarsControl.CompileType.Desktop)
        {
            UpdateAvatarDownloadUI(0, true);
            // The callback receives the progress fraction and a done flag. The preview avatars are
            // destroyed right after this call, while the download carries on.
            BradazaAppManager.DownloadAllAssetsForAvatar(DesktopNewAvatarControl.SelectedAvatarId, (float arg1, bool arg2) =>
            {
                UpdateAvatarDownloadUI(arg1, true);
                if (arg2)
                {
                    BradazaAppManager.EditAvatar(DesktopNewAvatarControl.SelectedAvatarId);
                }
            });
            DesktopNewAvatarControl.DestroyAllAvatars(true);
        }
        else
        {
            AppBaseFiguresControl.DestroyAllAvatars(false);
            DesktopNewAvatarControl_OnAvatarSelected(AppBaseFiguresControl.SelectAvatarGameObject);
        }
        
    }

    /// <summary>
    /// Also handles DesktopNewAvatarControl.OnAvatarSelected. The avatar is put on the spinner and
    /// made current before EditAvatar is entered, because the EditAvatar setup reads the current
    /// avatar's name.
    /// </summary>
    public void DesktopNewAvatarControl_OnAvatarSelected(GameObject Avatar)
    {
        ToggleNoClickPanel(true);
        Avatar.transform.localPosition = Vector3.zero;
        Avatar.transform.localEulerAngles = Vector3.zero;
        Avatar.transform.SetParent(AvatarSpinner.transform, false);

        BradazaAppManager.SetCurrentAvatarItem(Avatar);
        CurrentAppState = AppState.EditAvatar;
    }

    public void NewAvatar_LoadingAvatarInactivate()
    {
        ToggleNoClickPanel(false);
    }

    /// <summary>
    /// Blocks input while the base avatars load. The NewAvatar setup does not clear the blocker;
    /// NewAvatar_LoadingAvatarInactivate does.
    /// </summary>
    private void MyAvatarsNewAvatarClicked()
    {
        ToggleNoClickPanel(true);
        CurrentAppState = AppState.NewAvatar;
    }

    /// <summary>
    /// The back button's meaning depends on the state. Account screens return to Login, and the
    /// avatar lists ask to log out. NewAvatar returns to the list only if the user has avatars.
    /// Edit mode leaves the share view or asks about saving. Any other state ignores it.
    /// </summary>
    private void BackButtonPushed()
    {
        switch (CurrentAppState)
        {
            case AppState.CreateAccount:
                CurrentAppState = AppState.Login;
                break;
            case AppState.ForgotPassword:
                CurrentAppState = AppState.Login;
                break;
            case AppState.MyAvatars:
                ShowLogOutDialog();
                break;
            case AppState.NewAvatar:
                // The desktop helper's created objects are destroyed in both build types.
                DesktopNewAvatarControl.DestroyCreatedObjects();
                if (BradazaAppManager.GetUserAvatars().Count < 1)
                {
                    ShowLogOutDialog();
                }
                else
                {
                    CurrentAppState = AppState.MyAvatars;
                }
                break;
            case AppState.EditAvatar:
            if (isViewerMode)
                {
                    SharePanelExitButtonPushed();
                }
                else
                {
                    ShowSaveDialog();
                }
                break;
            default:
                break;
        }
    }


    public void ShowLogOutDialog()
    {
        LogoutPanel.PanelOn();
    }

    /// <summary>
    /// Going to Login runs the teardown of the state being left, which clears that state's lists or
    /// previews.
    /// </summary>
    public void LogOutConfirm()
    {
        CurrentAppState = AppState.Login;
    }

    /// <summary>
    /// Reopens the panel the dialog covered. The avatar count decides which one, as in
    /// BackButtonPushed's NewAvatar case.
    /// </summary>
    public void LogOutCancel()
    {
        if (BradazaAppManager.GetUserAvatars().Count < 1)
        {
            NewAvatarPanel.PanelOn();
        }
        else
        {
            MyAvatarsPanel.PanelOn();
        }
    }

    public void ShowDeleteDialog(string name)
    {
        DeletePanel.PanelOn();
    }

    /// <summary>
    /// The avatar count is read straight after ConfirmDeleteAvatar. When the last avatar is
    /// deleted, the app moves to NewAvatar.
    /// </summary>
    public void DeleteConfirmed()
    {
        MyAvatarsControl.ConfirmDeleteAvatar();
        if (BradazaAppManager.GetUserAvatars().Count < 1)
        {
            CurrentAppState = AppState.NewAvatar;
        }
        else
        {
            MyAvatarsPanel.PanelOn();
        }
    }

    public void DeleteCanceled()
    {
        MyAvatarsPanel.PanelOn();
    }

    /// <summary>
    /// On mobile, the dialog appears only when UndoRedoControl reports unsaved changes; otherwise
    /// the app leaves as if Don't Save was chosen. Desktop always asks.
    /// </summary>
    public void ShowSaveDialog()
    {
        if(compileType == MyAvatarsControl.CompileType.Mobile)
        {
            if (UndoRedoControl.AreThereUnsavedChanges())
            {
                SavePanel.PanelOn();
            }
            else
            {
                SavePanel_DontSaveBtnClicked();
            }
        }
        else
        {
            SavePanel.PanelOn();
        }
        
    }

    /// <summary>
    /// Only acts while the splash panel reports itself as on, so a click that arrives before or
    /// after it is shown does nothing.
    /// </summary>
    private void SplashDone()
    {
        if (SplashScreenPanel.on == true)
        {
            CurrentAppState = AppState.Login;
        }
    }

    /// <summary>
    /// Nothing happens unless the age gate is ticked and all three fields are non-empty, and no
    /// message is shown in that case. The callback turns AuthError.None into the localized Success
    /// text and any other error into Error, then passes the text to
    /// BradazaAppManager_OnAccountCreated.
    /// </summary>
    private void SubmitCreateAccountCredentials()
    {
        if (AgeGateToggle.isOn)
        {
            string email = CreateAccount_EmailInput.text;
            string username = CreateAccount_UsernameInput.text;
            string password = CreateAccount_PasswordInput.text;
            if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                ToggleNoClickPanel(true);
                BradazaAppManager.CreateAccount(email, username, password, error => BradazaAppManager_OnAccountCreated(error == Auth.AuthError.None ? AppLocalizationManager.LocalContainer.Success : AppLocalizationManager.LocalContainer.Error, error == Auth.AuthError.None));
            }
        }
    }

    /// <summary>
    /// The result arrives through the OnForgotPasswordEmailSent event, which releases the blocker
    /// set here.
    /// </summary>
    private void SubmitForgotPassword()
    {
        string email = ForgotPassword_EmailInput.text;
        if (!string.IsNullOrEmpty(email))
        {
            ToggleNoClickPanel(true);
            BradazaAppManager.ForgotPassword(email);
        }
    }

    private void ShowNetworkDataPanel(string message, bool result)
    {
        NewtworkDataSentPanel.PanelOn();
        if (result)
            NetworkDataPanel_DisplayText.text = message;
        else
            NetworkDataPanel_DisplayText.text = message;
    }

    /// <summary>
    /// The panel's text decides the next screen. The localized Success text returns to Login, and
    /// leaving CreateAccount that way clears the form. Any other text reopens the panel of the
    /// current state.
    /// </summary>
    private void OnNetworkDataPanelButtonPushed()
    {
        if (NetworkDataPanel_DisplayText.text == AppLocalizationManager.LocalContainer.Success)
        {
            LoginPanel.PanelOn();
            CurrentAppState = AppState.Login;
        }
        else
        {
            switch (CurrentAppState)
            {
                case AppState.Login:
                    LoginPanel.PanelOn();
                    break;
                case AppState.ForgotPassword:
                    ForgotPasswordPanel.PanelOn();
                    break;
                case AppState.CreateAccount:
                    CreateAccountPanel.PanelOn();
                    break;
                default:
                    break;
            }
        }
    }

    #region RodneyViewerSetup
    /// <summary>
    /// Both cameras are restored to the pose recorded from Camera1 in Start.
    /// </summary>
    public void ResetRodneyCameraControls()
    {
        if (Camera1 != null)
        {
            Camera1.transform.localPosition = InitialCameraPos;
            Camera1.transform.localRotation = InitialCameraRot;
        }
        if (Camera2 != null)
        {
            Camera2.transform.localPosition = InitialCameraPos;
            Camera2.transform.localRotation = InitialCameraRot;
        }
    }

    /// <summary>
    /// The floor effects are hidden while the viewer is on, and the flag that BackButtonPushed
    /// checks is set.
    /// </summary>
    public void ToggleViewerState(bool on)
    {
        SparklyThingsAtFeet.SetActive(!on);
        FloorLines.SetActive(!on);
        isViewerMode = on;
    }

    /// <summary>
    /// Toggles every direct child of RRWorld except those named LIGHTS and PROPS, which stay as
    /// they are.
    /// </summary>
    public void ToggleWorld(bool on)
    {
        if (RRWorld != null)
        {
            foreach (Transform t in RRWorld.transform)
            {
                if (t.name != "LIGHTS" && t.name != "PROPS")
                {
                    t.gameObject.SetActive(on);
                }
            }
        }
        //you wanna set it to the opposite for the plane
        EditMode_ShareBackgroundPlane.GetComponent<MeshRenderer>().enabled = !on;
    }
    #endregion

    private void LoginForgotPasswordClicked()
    {
        CurrentAppState = AppState.ForgotPassword;
    }

    private void LoginCreateAccountClicked()
    {
        CurrentAppState = AppState.CreateAccount;
    }

    public void SetExportPanelToggle(bool toggle)
    {
        ExportingInProgressPanel.SetActive(toggle);
    }

    /// <summary>
    /// Closes both export panels and brings back the back button that EditMode_ExportButtonClicked
    /// hid.
    /// </summary>
    private void RPOExportControl_OnExportDone()
    {
        ExportControl.SetActive(false);
        ExportingInProgressPanel.SetActive(false);
        BackButton_BackButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Needs both fields non-empty. The result comes back through BradazaAppManager_OnLoggedIn with
    /// the localized Success or Error text.
    /// </summary>
    private void LoginSubmitClicked()
    {
        Debug.Log("Login button pushed");
        string username = Login_UsernameInput.text;
        string password = Login_PasswordInput.text;
        if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
        {
            ToggleNoClickPanel(true);
            BradazaAppManager.Login(username, password, error => BradazaAppManager_OnLoggedIn(error == Auth.AuthError.None ? AppLocalizationManager.LocalContainer.Success : AppLocalizationManager.LocalContainer.Error, error == Auth.AuthError.None));
        }
    }

    /// <summary>
    /// Requires Awake to have run, because it goes through the static uiControl.
    /// </summary>
    public static void SetAppStateExternally(AppState state)
    {
        uiControl.CurrentAppState = state;
    }

    /// <summary>
    /// Each call moves the orbit target by (maxDistance + minDistance) / 150. For example, with min
    /// 5 and max 10 the step is 0.1. Increasing the distance zooms the camera out.
    /// </summary>
    public static void SetZoomAmount(bool setIncrease)
    {
        float changeAmount = (cameraOrbit.maxDistance + cameraOrbit.minDistance) / 150;
        float calulation = changeAmount;
        if (!setIncrease)
            calulation = -calulation;

        cameraOrbit.targetDistance += calulation;
    }
    
    /// <summary>
    /// The long-press event passes the pressed button, which picks the zoom direction.
    /// </summary>
    private void DesktopUIControl_OnLongClick(Button btn)
    {
        if (btn == EditMode_ZoomInButton)
        {
            DesktopViewControl.ZoomInClicked();
        }
        else if (btn == EditMode_ZoomOutButton)
        {
            DesktopViewControl.ZoomOutClicked();
        }
    }
    bool isOnFinalFieldBeforeButton = false;
    /// <summary>
    /// Enter on a field whose name contains "password" or "email" presses the button directly below
    /// it in UI navigation. On any other selected button, Enter clicks that button. Tab moves
    /// selection to the next control below and opens it for typing if it is an InputField.
    /// </summary>
    void Update()
    {
        if ((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) && system.currentSelectedGameObject != null)
        {
            Selectable selected = system.currentSelectedGameObject.GetComponent<Selectable>();
            if (selected.name.ToLower().Contains("password")|| selected.name.ToLower().Contains("email"))
            {
                Selectable findSelectableOnDown = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
                if (findSelectableOnDown != null)
                {
                    Button foundBtn = findSelectableOnDown.GetComponent<Button>();
                    if (foundBtn != null)
                    {
                        foundBtn.onClick.Invoke();
                    }
                }
            }
            else
            {
                if (selected.GetComponent<Button>() != null)
                {
                    selected.GetComponent<Button>().onClick.Invoke();
                }
            }
        }

        if (Input.GetKeyDown(KeyCode.Tab) && system.currentSelectedGameObject != null)
        {
            Selectable findSelectableOnDown = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
            if (findSelectableOnDown != null)
            {
                InputField field = findSelectableOnDown.GetComponent<InputField>();
                if (field != null)
                {
                    field.OnPointerClick(new PointerEventData(system));
                }
                system.SetSelectedGameObject(findSelectableOnDown.gameObject, new BaseEventData(system));
            }
        }

        if(compileType == MyAvatarsControl.CompileType.Desktop)
        {
         if (Input.GetMouseButtonDown(0))
         {
             Vector3 mouseButton = Input.mousePosition;
             // The click position is converted with the child camera, its z is flattened to 0, and
             // the particle object is destroyed after 2 seconds.
             Vector3 mousePos = GetComponentInChildren<Camera>().ScreenToWorldPoint(mouseButton);
             mousePos = new Vector3(mousePos.x, mousePos.y, 0);
             GameObject go = Instantiate(MouseClickParticles, mousePos, Quaternion.identity);
             Destroy(go, 2);
         }

         // The zoom label updates only while the camera is still moving toward its target. For
         // example, with min 2 and max 10 the average is 6: distance 2 gives 150%, 6 gives
         // (2-6)/(6-2)/2*100 + 150 = 100%, and 10 gives 50%.
         if (cameraOrbit != null && Mathf.Abs(cameraOrbit.currentDistance - cameraOrbit.targetDistance) > .001f)
         {
             float avg = (cameraOrbit.maxDistance + cameraOrbit.minDistance) / 2;
             float remain = (cameraOrbit.minDistance - cameraOrbit.currentDistance) / (avg - cameraOrbit.minDistance);
             remain /= 2;

             int percentage = (int)System.Math.Round(remain  * 100, MidpointRounding.AwayFromZero);
             CameraOrbit_OnZoomChanged(percentage + 150);
         }
        }
    }

    private void CameraOrbit_OnZoomChanged(int percentage)
    {
        DesktopViewControl.UpdateZoomWithSomeAmount(percentage);
    }

    /// <summary>
    /// On shows the loading panel and the full-screen blocker. Off hides both and also hides and
    /// resets the avatar download bar.
    /// </summary>
    public void ToggleNoClickPanel(bool toggle, bool setDelay = false, string itemIDWhenDelay = "")
    {
        Debug.Log("**********************))))))))))))))))))))))******************* No Click has been set to: " + toggle);
		if (toggle)
		{
            LoadingPanel.On();
		}
		else
		{
            LoadingPanel.Off();
            UpdateAvatarDownloadUI(0, false);
		}
        NoClickPanel.SetActive(toggle);
    }
}
}
