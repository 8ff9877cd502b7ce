/*
 * Drives the app's screen flow as one state machine. Each panel is an inspector GameObject
 * resolved to its interface, and every change of CurrentAppState hides the old panel, shows the
 * new one and raises the static OnAppStateChanged event. Start wires the panel events first, then
 * runs Initialize, which applies optional overrides from a streaming-assets JSON file, restores a
 * saved session, sets the app id and secret, fetches the slot count and sets up the shop.
 * CheckInternetAndFetchLanguage then enters Splash, and panel events and callbacks move the state
 * through Login, ContentInstall and EditAvatar.
 */
using System.Collections;
using System.Linq;
using BradazaImplementationFramework;
using UnityEngine;
using Bradaza;
using Bradaza.Unity;
using Bradaza.Core;
using UnityEngine.Networking;
using UnityEngine.UI;

public class AppStateControl : MonoBehaviour
{
    /// <summary>
    /// Each panel pairs an inspector GameObject with the interface fetched from it in
    /// SetupInterfacesAndEvents. The state switches below call these interfaces without null
    /// checks, so every state that can be entered needs its object assigned.
    /// </summary>
    [Interface(typeof(ILogin))]
    public GameObject Login_Object;
    protected ILogin Login;

    [Interface(typeof(ICreateAccount))]
    public GameObject CreateAccount_Object;
    protected ICreateAccount CreateAccount;

    [Interface(typeof(ISplashScreen))]
    public GameObject SplashScreen_Object;
    protected ISplashScreen SplashScreen;

    [Interface(typeof(IForgotPassword))]
    public GameObject ForgotPassword_Object;
    protected IForgotPassword ForgotPassword;

    [Interface(typeof(IContentInstall))]
    public GameObject ContentInstall_Object;
    protected IContentInstall ContentInstall;

    [Interface(typeof(IEditAvatar))]
    public GameObject EditAvatar_Object;
    protected IEditAvatar EditAvatar;

    [Interface(typeof(IAppAvatars))]
    public GameObject AppAvatars_Object;
    protected IAppAvatars AppAvatars;

    [Interface(typeof(IUserAvatars))]
    public GameObject UserAvatars_Object;
    protected IUserAvatars UserAvatars;

    [Interface(typeof(IShare))]
    public GameObject Share_Object;
    protected IShare Share;

    [Interface(typeof(IExport))]
    public GameObject Export_Object;
    protected IExport Export;

    /// <summary>
    /// Found once in Awake and used by LoadAvatars to download and open the first avatar, so a
    /// UserAvatarsControl must exist in the scene.
    /// </summary>
    private UserAvatarsControl userAvatarControl;

    /// <summary>
    /// Set by AppStateIsChanging to the state being left, before either panel switch runs.
    /// </summary>
    [HideInInspector]
    public AppState PreviousAppState;
    /// <summary>
    /// Starts at Unknown, which neither switch handles, so the first move to Splash hides nothing.
    /// </summary>
    private AppState m_currentAppState = AppState.Unknown;

    public enum AppState
    {
        /// <summary>
        /// Unknown and Menu have no case in AppStateChangedFrom or AppStateChangedTo, so entering
        /// or leaving them shows or hides no panel.
        /// </summary>
        Unknown = 0,
        Splash = 1,
        Login = 2,
        CreateAccount = 3,
        ForgotPassword = 4,
        ContentInstall = 5,
        UserAvatars = 6,
        AppAvatars = 7,
        EditAvatar = 8,
        Export = 9,
        Share = 10,
        Menu = 11,
    }

    /// <summary>
    /// Handlers receive the new state first and the state being left second.
    /// </summary>
    public delegate void AppStateChanged(AppState currentState, AppState previousState);
    public static event AppStateChanged OnAppStateChanged;

    public AppState CurrentAppState
    {
        get { return m_currentAppState; }
        set
        {
            // Assigning the current value again is ignored: no panel is reshown and no event
            // fires.
            if (value != m_currentAppState)
            {
                // The transition runs while the field still holds the old state, so anything that
                // reads CurrentAppState during it sees the state being left.
                AppStateIsChanging(m_currentAppState, value);
                m_currentAppState = value;
            }
        }
    }

    /// <summary>
    /// Makes the R key on the splash screen clear the saved login only once per run.
    /// </summary>
    bool hasLoggedOut = false;
    private void Awake()
    {
        BradazaAppManager.BaseAvatarEmail = "base@avatars.example";

        // Keeps Update and coroutines running when the window loses focus, so downloads and the
        // waits in Initialize continue in the background.
        Application.runInBackground = true;
        
        userAvatarControl = FindObjectOfType<UserAvatarsControl>();
    }

    void Start()
    {
        // Must run before Initialize can finish, because the callback chain it starts writes
        // SplashScreen.hasInternet.
        SetupInterfacesAndEvents();

        StartCoroutine(Initialize(() =>
        {
            CheckInternetAndFetchLanguage();
        }));

        // Subscribed on a static event and removed again in OnDestroy.
        BradazaAppManager.OnAvatarLoadedForEditing += AvatarLoadedForEditing;
    }

    /// <summary>
    /// Picks the secret for the current environment in the same way Initialize picks the app id. A
    /// secret from the remote settings file takes priority. done is called once the Auth.SetApp job
    /// raises OnJobFinally.
    /// </summary>
    public void SetAppId(System.Action done = null)
    {
        var newSecret = string.Empty;
        if (BradazaAppManager.IsDevelopmentEnviornment)
        {
            newSecret = BradazaAppManager.ArtTestingSecretKey;
        }
        else
        {
            var sceneSetup = FindObjectOfType<SceneSetup>();
            if (sceneSetup != null)
            {
                if (sceneSetup.isVRChatDev)
                {
                    newSecret = BradazaAppManager.VRChatSecretKey;
                }
                else
                {
                    newSecret = BradazaAppManager.PlanCSecretKey;
                }
            }
            else
            {
                newSecret = BradazaAppManager.PlanCSecretKey;
            }
        }

        // Must run before Auth.SetApp reads CurrentAppId. Besides returning the secret, it can
        // replace CurrentAppId and BaseURL from the file. For example, Initialize stores the
        // environment's id, and a file with a non-zero appId then replaces it here, so Auth.SetApp
        // receives the file's id.
        var secret = SwapAppIdAndSecret();
        if (!string.IsNullOrEmpty(secret))
        {
            newSecret = secret;
        }

        var appJob = Auth.SetApp(BradazaAppManager.CurrentAppId, newSecret);
        appJob.OnJobFinally += (args) =>
        {
            done?.Invoke();
        };
    }

    /// <summary>
    /// Returns false with a default-built result when the file is missing. Otherwise it reads and
    /// parses the file on every call, and both Initialize and SwapAppIdAndSecret call it.
    /// </summary>
    public static bool TryGetCustomRemote(out BradazaAppManager.RemoteAPISettings result)
    {
        result = new BradazaAppManager.RemoteAPISettings();
        var path = Application.streamingAssetsPath + "/remoteAPISettings.json";
        if (System.IO.File.Exists(path))
        {
            //Read the text directly from the path
            var curJson = System.IO.File.ReadAllText(path);
            result = JsonUtility.FromJson<BradazaAppManager.RemoteAPISettings>(curJson);

            Debug.LogWarning("Found a remote setting, using");
            return true;
        }

        return false;
    }

    /// <summary>
    /// An appId, url or secret that the file leaves empty is ignored.
    /// </summary>
    string SwapAppIdAndSecret()
    {
        // An appId of 0 counts as unset. The empty string returned when no secret is set tells
        // SetAppId to keep the secret it chose itself.
        if (TryGetCustomRemote(out var res))
        {
            if (res.appId != 0)
            {
                BradazaAppManager.CurrentAppId = res.appId;
            }

            if (!string.IsNullOrEmpty(res.url))
            {
                BradazaAppManager.BaseURL = res.url;
            }

            if (!string.IsNullOrEmpty(res.secret))
            {
                return res.secret;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Turns on updateWhenOffscreen for every skinned mesh renderer under the avatar, including
    /// inactive ones. Their bounds are then recalculated every frame, so the mesh is not culled
    /// because of stale bounds while it is posed or moved.
    /// </summary>
    void AvatarLoadedForEditing(GameObject avatar)
    {
        var renderers = avatar.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        foreach (var rend in renderers)
        {
            rend.updateWhenOffscreen = true;
        }
    }

    /// <summary>
    /// Each WaitUntil polls a flag that a callback sets, so the steps run strictly in order:
    /// session restore, app id, slot count, shop setup, then texture limits and done.
    /// </summary>
    IEnumerator Initialize(System.Action done)
    {
        Bradaza.Asset.MeshItem.ToggleSMRUpdateWhenOffscreen(true);
        BradazaAppManager.DoShopping = true;
        string url = "https://avatars.example";
        // This default is replaced only by a positive logLevel from the settings file. It is
        // applied after the session and app id steps, just before shop setup.
        var logLevel = 300;
        if (TryGetCustomRemote(out var res))
        {
            if (!string.IsNullOrEmpty(res.url))
            {
                Debug.LogError("Using custom url: " + res.url);
                url = res.url;
            }
            if (!string.IsNullOrEmpty(res.sessionId))
            {
                Debug.LogError("Using custom sessionId");
                // A session id from the file is saved, so the restore step below uses it as if a
                // previous login had stored it.
                VRChatOAuthManager.Instance.SaveSessionId(res.sessionId);
            }
            if (res.logLevel > 0)
            {
                logLevel = res.logLevel;
                Debug.LogError("Using custom logLevel: " + logLevel);
            }
        }

        Auth.SetEnvironmentCustom(url);
        BradazaAppManager.BaseURL = url;
        ulong appid;
        if (BradazaAppManager.IsDevelopmentEnviornment)
        {
            appid = BradazaAppManager.ArtTestingAppId;
            Debug.Log("Setting to DEVELOPMENT enviornment");
        }
        else
        {
            var sceneSetup = FindObjectOfType<SceneSetup>();
            if (sceneSetup != null)
            {
                if (sceneSetup.isVRChatDev)
                {
                    appid = BradazaAppManager.VRChatAppId;
                }
                else
                {
                    appid = BradazaAppManager.PlanCAppId;
                }
            }
            else
            {
                appid = BradazaAppManager.PlanCAppId;
            }
            Debug.Log("Setting to PRODUCTION enviornment");
        }

        //test login first
        var savedSessionId = VRChatOAuthManager.Instance.GetSavedSessionId();
        var hadSessionID = false;
        // Without a saved session, the restore is skipped and hadSessionID stays false, so the
        // slot count is never fetched. A failed restore still sets the done flag; only IsLoggedIn
        // is left unset.
        if (!string.IsNullOrEmpty(savedSessionId))
        {
            hadSessionID = true;
            var restoreSessionDone = false;
            var sessionJob = Auth.RestoreSession(savedSessionId);
            sessionJob.OnJobDone += (job) =>
            {
                if (((RestoreSessionJob)job).GetResult() != null)
                {
                    //OK to proceed!
                    BradazaAppManager.IsLoggedIn = true;
                }
                restoreSessionDone = true;
            };
            yield return new WaitUntil(() => restoreSessionDone == true);
        }

        var isDoneWithAppSetting = false;
        // Stored before SetAppId, so Auth.SetApp uses it unless the settings file supplies another
        // appId.
        BradazaAppManager.CurrentAppId = appid;
        SetAppId(() =>
        {
            isDoneWithAppSetting = true;
        });
        yield return new WaitUntil(() => isDoneWithAppSetting == true);

        //need to grab slot count
        if (hadSessionID)
        {
            // The cookie is split at the first '=' only, so "s=abc=def" gives the value "abc=def".
            // A cookie with no '=' gives one part, and both the save and the slot fetch are
            // skipped.
            var sessionId = Auth.GetCookie().Split(new[] { '=' }, 2);
            if (sessionId.Length > 1)
            {
                // Saves the id that Auth now holds, replacing the one restored above, and sends
                // the same value as the cookie of the slot request.
                VRChatOAuthManager.Instance.SaveSessionId(sessionId[1]);
                yield return StartCoroutine(GetAvatarSlotCount(sessionId[1]));
            }
        }

        Configuration.SetLogLevel((LogLevel)logLevel);
        var setShopDone = false;
        // A failed shop setup is only logged, and initialization continues either way.
        ShopSetup.DoShopSetup(result =>
        {
            if (!result)
            {
                Debug.LogError("Error doing shop setup");
            }
            setShopDone = true;
        });
        yield return new WaitUntil(() => setShopDone == true);

        Debug.Log("Enabling packed mesh");
        Bradaza.Utils.FeatureDetection.SetSupportsPackedMesh(true);

        var hdrSupported = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.DefaultHDR);
        var preferredTextureMaxSize = Bradaza.Utils.FeatureDetection.GetPreferredTextureMaxSize();
        // Sizes of 4096 and above, and 0, are clamped to 2048. For example, 8192 becomes 2048,
        // while 1024 is kept.
        if (preferredTextureMaxSize >= 4096 || preferredTextureMaxSize == 0)
        {
            Debug.Log("Clamping max texture size to 2k");
            preferredTextureMaxSize = 2048;
        }

        Bradaza.Utils.FeatureDetection.OverridePreferredTextureMaxSize(preferredTextureMaxSize);
        // done is the callback passed from Start, which calls CheckInternetAndFetchLanguage, the
        // step that leaves Unknown.
        done?.Invoke();
    }

    /// <summary>
    /// Sends the session as cookie "s" with a 20-second timeout. A reply with Status 0 sets the
    /// menu's AvatarSlotCount to AvatarSlots, and any other status sets it to 0. A network or HTTP
    /// error is only logged and leaves the count as it was.
    /// </summary>
    internal IEnumerator GetAvatarSlotCount(string sessionId)
    {
        var url = BradazaAppManager.BaseURL + "/api/v3/vrchat/settings";
        var request = UnityWebRequest.Get(url);
        request.timeout = 20;
        request.SetRequestHeader("Cookie", "s=" + sessionId);
        yield return request.SendWebRequest();

        if (request.isNetworkError || request.isHttpError)
        {
            Debug.LogError(request.error);
            Debug.LogError(request.downloadHandler.text);
        }
        else
        {
            var text = request.downloadHandler.text;
            var settings = JsonUtility.FromJson<VRChatSettingsPOCO>(text);
            if(settings.Status == 0)
            VRChatMenu._instance.AvatarSlotCount = settings.AvatarSlots;
            else VRChatMenu._instance.AvatarSlotCount = 0;

        }
    }

    /// <summary>
    /// The colour sets are fetched only after the language containers load. Their result becomes
    /// SplashScreen.hasInternet, and the state moves to Splash. If the language fetch fails,
    /// hasInternet is set to false and the state is not changed.
    /// </summary>
    public virtual void CheckInternetAndFetchLanguage()
    {
        AppLocalizationManager.FetchLanguageContainersFromWeb((response) =>
        {
            if(response)
            {
                BradazaColorManager.Instance().FetchColorSetsFromWeb((response2) => 
                {
                    SplashScreen.hasInternet = response2;
                    CurrentAppState = AppState.Splash;
                });
            }
            else
            {
                SplashScreen.hasInternet = false;                            
            }
        });
    }

    /// <summary>
    /// Set by holding E during Splash and read later by LoadAvatars. Nothing clears it, so one
    /// press is enough.
    /// </summary>
    public bool LoadBaseInsteadOfUser { get; private set; }
    void Update()
    {
        // Holding R during Splash clears the saved session id and username once; hasLoggedOut
        // blocks the repeats that GetKey would otherwise give every frame.
        if(CurrentAppState == AppState.Splash && !hasLoggedOut && Input.GetKey(KeyCode.R))
        {
            hasLoggedOut = true;
            VRChatOAuthManager.Instance.SaveSessionId(string.Empty);
            VRChatOAuthManager.Instance.SaveUsername(string.Empty);
        }

        if(CurrentAppState == AppState.Splash && Input.GetKey(KeyCode.E))
        {
            LoadBaseInsteadOfUser = true;
        }
    }

    void OnDestroy()
    {
        // Removes the static subscription made in Start. Without this, the static event would keep
        // a delegate to this destroyed component and go on calling it.
        BradazaAppManager.OnAvatarLoadedForEditing -= AvatarLoadedForEditing;
    }

    /// <summary>
    /// A panel whose object is unassigned keeps a null interface and gets no handlers. Only Login,
    /// CreateAccount, SplashScreen and ForgotPassword raise events that are handled here.
    /// </summary>
    protected virtual void SetupInterfacesAndEvents()
    {
        if (Login_Object != null)
        {
            this.Login = Login_Object.GetComponent<ILogin>();

            Login.LoginAttempt += Login_LoggedIn;
            Login.GoToCreateAccount += Login_CreateAccount;
            Login.GoToForgotPassword += Login_ForgotPassword;
        }

        if (CreateAccount_Object != null)
        {
            CreateAccount = CreateAccount_Object.GetComponent<ICreateAccount>();
            CreateAccount.AccountCreated += CreateAccount_AccountCreated;
            CreateAccount.AccountCreatedClosed += CreateAccount_AccountCreatedClosed;
        }

        if (SplashScreen_Object != null)
        {
            SplashScreen = SplashScreen_Object.GetComponent<ISplashScreen>();
            SplashScreen.SplashDone += SplashScreen_SplashDone;
        }

        if (ForgotPassword_Object != null)
        {
            ForgotPassword = ForgotPassword_Object.GetComponent<IForgotPassword>();
            ForgotPassword.PasswordForgotten += ForgotPassword_PasswordForgotten;
            ForgotPassword.ForgotPasswordClosed += ForgotPassword_ForgotPasswordClosed;
        }

        if (ContentInstall_Object != null)
        {
            ContentInstall = ContentInstall_Object.GetComponent<IContentInstall>();
        }

        if (EditAvatar_Object != null)
        {
            EditAvatar = EditAvatar_Object.GetComponent<IEditAvatar>();
        }

        if (AppAvatars_Object != null)
        {
            AppAvatars = AppAvatars_Object.GetComponent<IAppAvatars>();
        }

        if (UserAvatars_Object != null)
        {
            UserAvatars = UserAvatars_Object.GetComponent<IUserAvatars>();
        }

        if (Share_Object != null)
        {
            Share = Share_Object.GetComponent<IShare>();
        }

        if (Export_Object != null)
        {
            Export = Export_Object.GetComponent<IExport>();
        }
    }

    /// <summary>
    /// Closing this panel, like closing the create-account panel, returns to Login, which then
    /// passes straight on to ContentInstall.
    /// </summary>
    private void ForgotPassword_ForgotPasswordClosed(object sender, System.EventArgs e)
    {
        CurrentAppState = AppState.Login;
    }

    private void Login_ForgotPassword(object sender, System.EventArgs e)
    {
        CurrentAppState = AppState.ForgotPassword;
    }

    private void Login_CreateAccount(object sender, System.EventArgs e)
    {
        CurrentAppState = AppState.CreateAccount;
    }

    private void CreateAccount_AccountCreatedClosed(object sender, System.EventArgs e)
    {
        CurrentAppState = AppState.Login;
    }

    /// <summary>
    /// Runs From before To, so the old panel is hidden before the new one is shown. It then raises
    /// the static event if anyone has subscribed.
    /// </summary>
    private void AppStateIsChanging(AppState previousState, AppState newState)
    {
        Debug.Log(string.Format("app state changed to: {0}", newState));
        PreviousAppState = previousState;
        AppStateChangedFrom(previousState);
        AppStateChangedTo(newState);

        if (OnAppStateChanged != null)
        {
            OnAppStateChanged(newState, previousState);
        }
    }

    protected virtual void AppStateChangedFrom(AppState appState)
    {
        switch (appState)
        {
            case AppState.Splash:
                {
                    SplashScreen.UnShowPanel();
                    break;
                }
            // Login never shows a panel, but UnShowPanel is still called whenever Login is left.
            case AppState.Login:
                {
                    Login.UnShowPanel();
                    break;
                }
            case AppState.CreateAccount:
                {
                    CreateAccount.UnShowPanel();
                    break;
                }
            case AppState.ForgotPassword:
                {
                    ForgotPassword.UnShowPanel();
                    break;
                }
            case AppState.ContentInstall:
                {
                    ContentInstall.UnShowPanel();
                    break;
                }
            case AppState.UserAvatars:
                {
                    UserAvatars.UnShowPanel();
                    break;
                }
            case AppState.AppAvatars:
                {
                    AppAvatars.UnShowPanel();
                    break;
                }
            case AppState.EditAvatar:
                {
                    EditAvatar.UnShowPanel();
                    break;
                }
            case AppState.Export:
                {
                    Export.UnShowPanel();
                    break;
                }
            case AppState.Share:
                {
                    Share.UnShowPanel();
                    break;
                }
        }
    }


    protected virtual void AppStateChangedTo(AppState appState)
    {
        switch (appState)
        {
            case AppState.Splash:
                {
                    SplashScreen.ShowPanel();
                    break;
                }
            // Login never shows its panel. It clears the cache and moves on to ContentInstall a
            // frame later, once the setter has stored Login (a change from inside the setter would
            // be overwritten by it).
            case AppState.Login:
                {
                    BradazaAppManager.ClearCache();
                    WaitControl.WaitAFrame(() => CurrentAppState = AppState.ContentInstall);
                    break;
                }
            case AppState.CreateAccount:
                {
                    CreateAccount.ShowPanel();
                    break;
                }
            case AppState.ForgotPassword:
                {
                    ForgotPassword.ShowPanel();
                    break;
                }
            // Progress goes to 0.05 after a short delay so the panel can appear. It then takes the
            // sync values, 0.9 once the sync is done, the main-figure download progress, 0.95 when
            // that finishes, and 1 on entering EditAvatar.
            case AppState.ContentInstall:
                {
                    ContentInstall.ShowPanel();

                    //give for ui to show
                    WaitControl.WaitFor(.15f, () =>
                    {
                        ContentInstall.ContentInstallProgress(0.05f);
                    });


                    BradazaAppManager.UpdateAppWithLatestData((value, done) =>
                    {
                        if (done)
                        {
                            Debug.Log("Assets synced, moving onto DownloadAssetsForMainFigures");
                            ContentInstall.ContentInstallProgress(0.9f);
                            BaseFigure._instance.DownloadAssetsForMainFigures(() =>
                            {
                                Debug.Log("DownloadAssetsForMainFigures complete");
                                ContentInstall.ContentInstallProgress(.95f);

                                //load avatar
                                if (!VRChatMenu._instance.initialLoginDone)
                                {
                                    // LoadAvatars removes itself when the user avatars are
                                    // retrieved, so each pass through this branch runs it once.
                                    VRChatMenu.OnUserAvatarsRetrieved += LoadAvatars;
                                    StartCoroutine(VRChatMenu._instance.WaitAFrameToStart());
                                }
                                // Signed in already (back from the sign-in screens): the avatar is loaded, so the edit screen returns.
                                else
                                {
                                    CurrentAppState = AppState.EditAvatar;
                                }


                            }, (progress) =>
                            {
                                ContentInstall.ContentInstallProgress(progress);
                            });
                        }
                        else
                        {
                            ContentInstall.ContentInstallProgress(value);
                        }
                    });
                    break;
                }
            case AppState.UserAvatars:
                {
                    // Clears the cache references before the user avatars panel is shown.
                    BradazaCache.ClearReferences();
                    UserAvatars.ShowPanel();
                    break;
                }
            case AppState.AppAvatars:
                {
                    AppAvatars.ShowPanel();
                    break;
                }
            case AppState.EditAvatar:
                {
                    // Fills the install progress bar before the panel swap, which happens a frame
                    // later.
                    ContentInstall.ContentInstallProgress(1);

                    // The setup runs one frame later. The current avatar is placed at the height
                    // offset on Y, with X and Z at zero, and the camera is reset.
                    WaitControl.WaitAFrame(() =>
                    {
                        VRChatMenu._instance.SetupAvatarDisplay();
                        BaseFigure._instance.LoadBaseSettings();
                        EditAvatar.ShowPanel();
                        var offset = BradazaAppManager.GetHeightOffset();
                        BradazaAppManager.GetCurrentAvatarItemGameObject().transform.localPosition = new Vector3(0, offset, 0);
                        CameraManager.Instance.SetCameraToZero(false);


                    });
                    break;
                }
            case AppState.Export:
                {
                    Export.ShowPanel();
                    break;
                }
            case AppState.Share:
                {
                    Share.ShowPanel();
                    break;
                }
        }
    }

    /// <summary>
    /// Picks the first avatar to open: the first user avatar; or, if there is none, the first app
    /// avatar; or, if there is neither, it goes straight to EditAvatar. The avatar branches change
    /// state only in their done callback, after the download and load finish.
    /// </summary>
    private void LoadAvatars()
    {
        // Unsubscribing first makes this handler run once for each subscription made in the
        // ContentInstall state.
        VRChatMenu.OnUserAvatarsRetrieved -= LoadAvatars;
        //if you have auser avatar... load it
        if (BradazaAppManager.GetUserAvatars().Count < 1)
        {
            //load of our avatars
            if (BradazaAppManager.GetAppAvatars().Count < 1)
            {

                Debug.LogWarning("No app avatars found");
                CurrentAppState = AppState.EditAvatar;
            }
            else
            {
                //load that avatar
                userAvatarControl.LoadUpAvatarSelected(BradazaAppManager.GetAppAvatars().Keys.ToList()[0], (progress) =>
                {
                }, () =>
                {
                    this.CurrentAppState = AppState.EditAvatar;
                });
            }
        }
        else
        {
            var userAvatars = BradazaAppManager.GetUserAvatars();
            // With E held on the splash screen, the first app avatar is loaded and then tagged
            // with the first user avatar's GUID, both on the current item and on BaseFigure. The
            // base model therefore stands in under the user's id.
            if (LoadBaseInsteadOfUser)
            {
                userAvatarControl.LoadUpAvatarSelected(BradazaAppManager.GetAppAvatars().Keys.ToList()[0], (progress) =>
                {
                }, () =>
                {
                    var guid = userAvatars.Keys.ToList()[0];
                    BradazaAppManager.GetCurrentAvatarItem().BradazaGuid = guid;
                    BaseFigure._instance.currentUserGUID = guid;
                    this.CurrentAppState = AppState.EditAvatar;
                });
            }
            else
            {
                userAvatarControl.LoadUpAvatarSelected(userAvatars.Keys.ToList()[0], (progress) =>
                {
                }, () =>
                {
                    this.CurrentAppState = AppState.EditAvatar;
                });
            }
        }

    }

    /// <summary>
    /// Leaving the splash screen goes to Login, which moves on to ContentInstall a frame later.
    /// </summary>
    private void SplashScreen_SplashDone(object sender, System.EventArgs e)
    {
        CurrentAppState = AppState.Login;
    }

    /// <summary>
    /// Passes the panel's credentials to BradazaAppManager.Login and returns its result to the
    /// panel; no state change happens here. e must be a LoginEventArgs, or args is null.
    /// </summary>
    private void Login_LoggedIn(object sender, System.EventArgs e)
    {
        var args = e as LoginEventArgs;
        BradazaAppManager.Login(args.username, args.password, (returnArgs) =>
        {
            Login.LoginComplete(returnArgs);
        });

    }

    /// <summary>
    /// Forwards email, username and password, and reports success back to the panel. e must be a
    /// CreateAccountEventArgs.
    /// </summary>
    private void CreateAccount_AccountCreated(object sender, System.EventArgs e)
    {
        var args = e as CreateAccountEventArgs;
        BradazaAppManager.CreateAccount(args.email, args.username, args.password, (success) =>
        {
            CreateAccount.AccountCreationComplete(success);
        });
    }

    /// <summary>
    /// Forwards the email and reports success back to the panel. e must be a
    /// ForgotPasswordEventArgs.
    /// </summary>
    private void ForgotPassword_PasswordForgotten(object sender, System.EventArgs e)
    {
        var args = e as ForgotPasswordEventArgs;
        BradazaAppManager.ForgotPassword(args.email, (success) =>
        {
            ForgotPassword.ForgotPasswordComplete(success);
        });
    }

}
