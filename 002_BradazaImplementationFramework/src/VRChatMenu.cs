/*
 * Drives the VRChat sign-in and avatar-send UI: Start wires the login, send, cancel and status
 * buttons, and the Set* methods switch the menu between needs-login, logging-in, logged-in and
 * processing button states. Sending first checks for unowned premium items and free avatar slots,
 * then enters a pose and picture mode; DoAvatarUpload saves the avatar with the given screenshot
 * and, if that works, submits it to VRChat with up to three attempts before showing a result
 * popup. ToggleLoggedIn loads or clears the user's avatar lists and raises the static
 * login-changed and avatars-retrieved events. Many steps turn CameraControl off while a popup or
 * loading screen is shown and back on when done.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Bradaza;
using Bradaza.Asset;
using BradazaImplementationFramework;

public class VRChatMenu : MonoBehaviour
{
    public TMP_InputField NameInput = null;
    public Image AvatarPicture = null;
    public GameObject AvatarPictureDefault = null;

    public Button LoginButton = null;

    public Button LogoutButton = null;
    public TextMeshProUGUI StatusText = null;

    public TextMeshProUGUI VRChatEmailDisplay = null;

    public GameObject NoClickBlocker = null;
    public Button SendToVRChat = null;
    public GameObject AvatarUploadMask = null;
    public Transform AvatarProgressBar = null;

    public RectTransform MainBackgroundForAvatarImage = null;
    /// <summary>
    /// Counts failed submit attempts for the current send; SubmitAvatarCoroutine resets it to 0 and
    /// SubmitAvatarToVRChat compares it with submissionTriesTotal.
    /// </summary>
    int submissionTries = 0;

    /// <summary>
    /// Compared with the number of user avatars in SendToVRChatClicked to decide whether the slot
    /// check runs; LogoutVRChat sets it to 0.
    /// </summary>
    public int AvatarSlotCount { get; set; }

    public GameObject MainPictureObject = null;
    public RectTransform WindowObject = null;
    public bool isInPictureMode = false;
    /// <summary>
    /// Passed with zoomAmount to the camera manager when capture mode starts.
    /// </summary>
    public float rotY = 0;

    public UNOui_Animate namePanel = null;

    public GameObject CollapseButton= null;
    public GameObject CategoryButtons = null;
    public Sprite CircleSprite = null;

    public GameObject ImageCaptureButtons = null;
    public Button CancelImageCaptureButton = null;
    public Button CaptureImageButton = null;
    public Camera MainCamera = null;

    private Vector3 imageMoveToPosition;

    public MobileEditAvatarView mobileEditAvatarView;
    public Button BodyCategoryButton = null;

    /// <summary>
    /// Set by ToggleLoggedIn; LogoutVRChat does nothing while it is false.
    /// </summary>
    private bool loggedInToVRChat = false;

    /// <summary>
    /// Assigned in Start, so it stays null until this component has started, and a later instance
    /// overwrites it.
    /// </summary>
    public static VRChatMenu _instance = null;

    public bool initialLoginDone = false;
    /// <summary>
    /// With tries counted after each failure, 3 allows three submit attempts in total before the
    /// error popup.
    /// </summary>
    readonly int submissionTriesTotal = 3;

    public Button VRChatSettingsCancelButton = null;
    public GameObject Loading = null;
    public GameObject Processing = null;

    public Button LoginToSaveBtn = null;
    public Button CancelLoginBtn = null;
    public Button ImportAndEditBtn = null;
    public Button SendToVRChatBtn = null;

    public GameObject SubmitStatusPopup = null;
    public CameraController CameraControl = null;
    public Text SubmitStatusMainText = null;
    public Text SubmitStatusSubText = null;
    public Button SubmitStatusButton = null;
    public CreditCardStatus statusPopup = null;

    public delegate void UserAvatarsRetrieved();
    /// <summary>
    /// Raised after avatar lists are loaded on login, and also after they are cleared on logout.
    /// </summary>
    public static event UserAvatarsRetrieved OnUserAvatarsRetrieved;

    public delegate void UserLogInChanged(bool loggedIn);
    /// <summary>
    /// Raised with true by SetLoggedIn and false by SetNeedsLogin; SetIsLoggingIn and SetProcessing
    /// do not raise it.
    /// </summary>
    public static event UserLogInChanged OnUserLogInChanged;

    private float zoomAmount = 50f;
    /// <summary>
    /// Static and mirrored by isInPictureMode; both are set only in UpdateCaptureCameraView.
    /// </summary>
    public static bool isInCaptureMode = false;

    // Start is called before the first frame update
    void Start()
    {
        _instance = this;
        LoginToSaveBtn.onClick.AddListener(LoginVRChat);
        SendToVRChatBtn.onClick.AddListener(SendToVRChatClicked);
        CancelImageCaptureButton.onClick.AddListener(CancelButtonClicked);
        SubmitStatusButton.onClick.AddListener(SubmitStatusButtonClicked);
        // Starts in the needs-login state, so sending stays disabled until a login path calls
        // SetLoggedIn.
        SetNeedsLogin();
    }

    /// <summary>
    /// Fills the popup texts for success or failure and blocks camera input until
    /// SubmitStatusButtonClicked closes the popup.
    /// </summary>
    private void LaunchSubmitStatus(bool success)
    {
        if (success)
        {
            SubmitStatusMainText.text = "Success!";
            SubmitStatusSubText.text = "Your avatar has successfully been sent to VRChat.";
        }
        else
        {
            SubmitStatusMainText.text = "Error!";
            SubmitStatusSubText.text = "There was an error submitting your avatar to VRChat. Please try again.";
        }
        CameraControl.isEnabled = false;
        SubmitStatusPopup.SetActive(true);
    }

    void SubmitStatusButtonClicked()
    {
        CameraControl.isEnabled = true;
        SubmitStatusPopup.SetActive(false);
    }

    private void OnDestroy()
    {
    }

    public string GetCurrentUsername()
    {
        return VRChatEmailDisplay.text;
    }

    public bool IsLoggedInToVRChat()
    {
        return loggedInToVRChat;
    }

    void SetLoggedIn()
    {
        SendToVRChatBtn.interactable = true;
        LoginToSaveBtn.interactable = false;
        LoginToSaveBtn.gameObject.SetActive(false);

        // The event is null when nothing has subscribed, so it is checked before raising.
        if(OnUserLogInChanged != null)
            OnUserLogInChanged(true);
    }

    void SetNeedsLogin()
    {
        SendToVRChatBtn.interactable = false;
        LoginToSaveBtn.interactable = true;
        LoginToSaveBtn.gameObject.SetActive(true);

        if(OnUserLogInChanged != null)
            OnUserLogInChanged(false);
    }

    void SetIsLoggingIn()
    {
        SendToVRChatBtn.interactable = false;
        LoginToSaveBtn.interactable = false;
        LoginToSaveBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only hides the login button; SendToVRChatBtn keeps whatever interactable state it had.
    /// </summary>
    void SetProcessing()
    {
        LoginToSaveBtn.interactable = false;
        LoginToSaveBtn.gameObject.SetActive(false);
    }

    void EditAvatarButtonClicked()
    {
        if (BradazaAppManager.GetUserAvatars().Count < 1)
            return;
        BaseFigure._instance.ResetToLastSaved();
        BaseFigure.OnAvatarLoaded += OnAvatarloaded;
    }

    void OnAvatarloaded()
    {
        BaseFigure.OnAvatarLoaded -= OnAvatarloaded;
        WaitControl.WaitFor(0.1f, delegate
           {
               ImportAndEditBtn.interactable = true;
           });
    }

    /// <summary>
    /// Asks the server who the user is and waits for the job; the callback reads
    /// BradazaAppManager.IsLoggedIn rather than the job result to decide. Signed out, it waits to
    /// the end of the frame and calls ToggleLoggedIn(false); signed in, it loads owned products and
    /// then calls ToggleLoggedIn(true) without loggedOnLater, so the current avatar guid is kept.
    /// AppLaunch is tracked in both branches.
    /// </summary>
    public IEnumerator WaitAFrameToStart()
    {
        var whoAmIJobDone = false;
        var whoamIjob = Auth.WhoAmI();
        bool loggedIn = false;
        var userName = string.Empty;
                
        whoamIjob.OnJobDone += (Job _) =>
        {
            loggedIn = BradazaAppManager.IsLoggedIn;
            if (loggedIn)
                userName = whoamIjob.GetResult().handle;
            whoAmIJobDone = true;
        };

        // WaitUntil re-checks the flag each frame until the job callback sets it.
        yield return new WaitUntil(() => whoAmIJobDone);
        Debug.Log("Logged in as: " + userName + " loggedInBool: " + loggedIn);
        if (!loggedIn)
        {
            yield return new WaitForEndOfFrame();
            ToggleLoggedIn(false);
            Tracking.Track(Application.version, "AppLaunch", string.Empty, string.Empty, string.Empty, 0, 0, new Dictionary<string, string>());
        }
        else
        {
            BradazaAssetCart.Instance.QueryForProductsOwned(delegate (bool success) 
            {
                ToggleLoggedIn(true);
                BradazaFiatCart.Instance.UpdateCoinBalance();
            });
            Tracking.Track(Application.version, "AppLaunch", string.Empty, string.Empty, string.Empty, 0, 0, new Dictionary<string, string>());
        }
    }

    /// <summary>
    /// Turning on puts the figure into a pose, stops the random eye movement, moves the camera and
    /// hides the name panel; turning off reverses these and clicks BodyCategoryButton to reselect
    /// the body category. Both paths then swap the picture and capture buttons against the collapse
    /// and category buttons, and set up or clean up the picture last.
    /// </summary>
    void UpdateCaptureCameraView(bool on)
    {
        isInCaptureMode = on;
        if (on)
        {
            mobileEditAvatarView.PoseSelected();
            BradazaRandomEyesControl.Stop();
            VRSingleton<CameraManager>.Instance.SetCameraTargetPosition(1, rotY, zoomAmount);
            VRSingleton<CameraManager>.Instance.SetCameraToZero(true);
            namePanel.Off();
            PoseHelper.poseHelperInstance.Setup();
            AnimationPoseControl.RunResponseAnimation("Pose");
        }
        else
        {
            BradazaRandomEyesControl.Restart();
            namePanel.On();
            AnimationPoseControl.SetIdle();
            PoseHelper.poseHelperInstance.Finish();
            BodyCategoryButton.onClick.Invoke();
            VRSingleton<CameraManager>.Instance.SetCameraToZero(false);
        }
        MainPictureObject.SetActive(on);
        isInPictureMode = on;
        CollapseButton.SetActive(!on);
        CategoryButtons.SetActive(!on);
        ImageCaptureButtons.SetActive(on);
        if (on)
            CaptureVRChatImage._instance.SetupPicture();
        else
            CaptureVRChatImage._instance.CleanUpPicture();
    }

    public void SetupAvatarDisplay()
    {
    }

    /// <summary>
    /// Leaves capture mode, attaches the screenshot as thumbnail and stores the current height
    /// before saving. While saving is true, LateUpdate holds the avatar at unit scale. On a failed
    /// save the UI returns to logged-in and shows the error popup; on success submission starts.
    /// The panels are tweened back in both cases.
    /// </summary>
    public void DoAvatarUpload(Texture2D screenShot)
    {
        SetProcessing();
        UpdateCaptureCameraView(false);
        var ai = BradazaAppManager.GetCurrentAvatarItem();
        ai.Thumbnail = screenShot;
        saving = true;
        ai.BodyManager.HeightScaleEnabled = true;
        // Needs a HeightTextUpdate in the scene; FindObjectOfType returns null otherwise and this
        // line throws.
        ai.BodyManager.Height = FindObjectOfType<HeightTextUpdate>().CurrentHeight;
        Processing.SetActive(true);
        CameraControl.isEnabled = false;
        BradazaAppManager.AddAvatar(ai, delegate (bool result) {
            saving = false;
            ai.BodyManager.HeightScaleEnabled = false;
            if (result)
            {
                SubmitAvatarCoroutine();
            }
            else
            {
                Processing.SetActive(false);
                CameraControl.isEnabled = true;
                SetLoggedIn();
                LaunchSubmitStatus(false);
            }
            BaseFigure._instance.TweenMainAndSidePanels(true);
        });
    }

    bool saving;
    /// <summary>
    /// LateUpdate runs after every Update, so this scale overrides any change made to the avatar
    /// earlier in the same frame while a save is pending.
    /// </summary>
    void LateUpdate()
    {
        if (saving)
        {
            BradazaAppManager.GetCurrentAvatarItemGameObject().transform.localScale = new Vector3(1f, 1f, 1f);
        }
    }

    void CaptureButtonClicked()
    {

    }

    void CancelButtonClicked()
    {
        BaseFigure._instance.TweenMainAndSidePanels(true);
        UpdateCaptureCameraView(false);
    }

    /// <summary>
    /// With shopping on, any item on the avatar that is premium and not owned sends the user to
    /// AssetUploadCart and stops the send.
    /// </summary>
    public void SendToVRChatClicked()
    {
        if (BradazaAppManager.DoShopping)
        {
            var items = GetGuidsOnAvatar().Keys.ToList();

            List<string> itemsNeedingUpload = new List<string>();
            foreach(var item in items)
            {
                bool isPremium = BaseFigure._instance.IsItemPremium(item);
                bool isOwned = BaseFigure._instance.IsItOwned(item);
                if(isPremium && !isOwned)
                {
                    itemsNeedingUpload.Add(item);
                }
            }

            if(itemsNeedingUpload.Count > 0)
            {
                AssetUploadCart.Instance.Setup(itemsNeedingUpload);
                return;
            }
        }

        var allowedSlots = AvatarSlotCount;
        var avatars = BradazaAppManager.GetUserAvatars();
        var listOfAvatars = avatars.Values.ToList();
        // The slot check runs only when the user has at least AvatarSlotCount avatars. The flag
        // becomes true if any of the first AvatarSlotCount avatars is not being processed, and
        // only when none is found does the popup block the send. Example: 4 slots, 5 avatars, the
        // first four all processing, so the popup shows; with AvatarSlotCount 0 the loop never
        // runs and the popup also shows.
        if (allowedSlots <= listOfAvatars.Count)
        {
            bool firstFourSlotsProcessing = false;
            for (int i = 0; i < allowedSlots; i++)
            {
                if(!VRChatAppNetwork._instance.IsAvatarBeingProcessed(listOfAvatars[i].Guid))
                {
                    firstFourSlotsProcessing = true;
                }
            }
            if (!firstFourSlotsProcessing)
            {
                statusPopup.Setup(false, string.Empty, "Uh oh! Looks like all of your avatar slots are currently being processed.", "Okay", delegate { });
                return;
            }
        }
        // Hides the main and side panels before entering capture mode; CancelButtonClicked tweens
        // them back.
        BaseFigure._instance.TweenMainAndSidePanels(false);
        UpdateCaptureCameraView(true);
    }

    /// <summary>
    /// Collects the Bradaza guids of every item under the avatar, including inactive ones. Dictionary
    /// keys remove duplicates, and the value is a fixed marker.
    /// </summary>
    Dictionary<string,string> GetGuidsOnAvatar()
    {
        var ai = BradazaAppManager.GetCurrentAvatarItem();
        var guids = new Dictionary<string, string>();

        var itemList = ai.GetComponentsInChildren<Bradaza.Asset.ItemBase>(true);
        foreach (var item in itemList)
        {
            if (item.BradazaGuid != null)
            {
                guids[item.BradazaGuid] = "guid";
            }
        }

        return guids;
    }

    /// <summary>
    /// Tracks the saved avatar with the guids of its items, then clears the progress bar and the
    /// try counter before the first submit attempt.
    /// </summary>
    void SubmitAvatarCoroutine()
    {
        var guids = GetGuidsOnAvatar();

        Tracking.Track(Application.version, "AvatarSaved", string.Empty, BradazaAppManager.GetCurrentAvatarItem().BradazaGuid, string.Empty, 0, 0, guids);

        AvatarProgressBar.localScale = new Vector3(0, 1, 1);
        submissionTries = 0;
        StartCoroutine(SubmitAvatarToVRChat());
    }

    IEnumerator SubmitAvatarToVRChat()
    {
        var avatarID = BradazaAppManager.GetCurrentAvatarGUID();
        // Stays null until the submit callback fires, so the WaitUntil below can tell "no answer
        // yet" from a failure.
        bool? submitedAvatar = null;
        Tracking.Track(Application.version, "SubmitToVRChat", "Start", avatarID, string.Empty, 0, 0, new Dictionary<string, string>());
        VRChatAppNetwork._instance.SubmitAvatar(avatarID, delegate (bool result) 
        {
            if (result)
            {
                submitedAvatar = true;
            }
            else
            {
                submitedAvatar = false;
            }
        });

        yield return new WaitUntil(() => submitedAvatar != null);

        if (!submitedAvatar.Value)
        {
            submissionTries++;
            if (submissionTries < submissionTriesTotal)
            {
                // Waits 5 seconds, then runs a nested attempt; yielding on StartCoroutine makes
                // this attempt finish only when the nested one does, and the final failure branch
                // runs inside the last nested attempt.
                yield return new WaitForSeconds(5);

                yield return StartCoroutine(SubmitAvatarToVRChat());
            }
            else
            {
                AvatarProgressBar.localScale = new Vector3(0, 1, 1);
                SetLoggedIn();
                LaunchSubmitStatus(false);
                Processing.SetActive(false);
                CameraControl.isEnabled = true;
            }
        }
        else
        {
            // Processing is hidden as soon as the submit is accepted; the final popup comes later
            // from AvatarProgressFinished, and progress updates are ignored.
            Processing.SetActive(false);
            CameraControl.isEnabled = true;
            VRChatAppNetwork._instance.GetAvatarUpdates(avatarID, delegate (float progress, string status)
            {
            }, delegate (bool success)
            {
                AvatarProgressFinished(success);
            });
        }
    }

    /// <summary>
    /// Tracks the finish only when a current avatar item exists, but always restores the logged-in
    /// buttons and shows the result popup.
    /// </summary>
    void AvatarProgressFinished(bool success)
    {
        if(BradazaAppManager.GetCurrentAvatarItem() != null)
        {
            var status = success ? "success" : "fail";
            Tracking.Track(Application.version, "SubmitToVRChat", "Finish", BradazaAppManager.GetCurrentAvatarItem().BradazaGuid, status, 0, 0, new Dictionary<string, string>());
        }

        SetLoggedIn();
        LaunchSubmitStatus(success);
    }

    /// <summary>
    /// Called from the Cancel button of the logging-in popup after the OAuth request is cancelled.
    /// </summary>
    void AvatarLoginCanceled()
    {
        initialLoginDone = false;
        LoginButton.interactable = true;
        SetNeedsLogin();
    }

    /// <summary>
    /// Blocks the camera, disables both buttons and starts an OAuth request whose completion runs
    /// on the main thread. On success the chain is: show the name, refresh coins, download figure
    /// assets, load owned products, then ToggleLoggedIn with loggedOnLater so the user's first
    /// avatar becomes current, and finally reset the view and hide Loading. The popup with Cancel
    /// is set up after the handler is attached.
    /// </summary>
    void LoginVRChat()
    {
        CameraControl.isEnabled = false;
        SetIsLoggingIn();
        var loginJobRequest = VRChatOAuthManager.EnqueueInstancedNewRequest();
        loginJobRequest.mainThread = true;
        loginJobRequest.OnJobDone += (Job a) =>
        {
            if (a.wasSuccess == true)
            {
                statusPopup.TurnOff();
                Loading.SetActive(true);
                var name = loginJobRequest.vrchatUserName;
                VRChatEmailDisplay.text = name;
                BradazaFiatCart.Instance.UpdateCoinBalance();
                BaseFigure._instance.DownloadAssetsForMainFigures(delegate
                {
                    BradazaAssetCart.Instance.QueryForProductsOwned(delegate 
                    {
                        ToggleLoggedIn(true, true, delegate
                        {
                            BaseFigure._instance.ResetView();
                            Loading.SetActive(false);
                            CameraControl.isEnabled = true;
                        });
    
                    });
                }, delegate (float progress)
                {
                });
            }
            else if (!a.wasAborted.HasValue || (a.wasAborted.HasValue && !a.wasAborted.Value))
            {
                initialLoginDone = false;
                SetNeedsLogin();
                statusPopup.TurnOff();
                CameraControl.isEnabled = true;
            }
        };
        statusPopup.Setup(false, string.Empty, "Logging In...", "Cancel", delegate
        {
            VRChatOAuthManager.Instance.CancelRequest();
            AvatarLoginCanceled();
            CameraControl.isEnabled = true;
        });
    }

    /// <summary>
    /// Signed in, it clicks the settings cancel button, clears the saved session and username, logs
    /// out on the network, and then dispatches the local reset. After the figure assets download,
    /// the avatar gets a fresh guid, slots go to 0, owned assets and avatar state are cleared, and
    /// done is called last.
    /// </summary>
    public void LogoutVRChat(System.Action done = null)
    {
       if (!loggedInToVRChat) return;

        VRChatSettingsCancelButton.onClick.Invoke();

        CameraControl.isEnabled = false;
        VRChatOAuthManager.Instance.SaveSessionId(string.Empty);
        VRChatOAuthManager.Instance.SaveUsername(string.Empty);

        Loading.SetActive(true);

        VRChatAppNetwork._instance.LogoutVRChat(() => {
            Dispatcher.InvokeAsync(() => {
                // Signed out in the core too: a later start of the flow (WaitAFrameToStart) must not read a stale sign-in.
                BradazaAppManager.IsLoggedIn = false;
                BaseFigure._instance.DownloadAssetsForMainFigures(delegate
                {
                    Loading.SetActive(false);
                    BradazaAppManager.GetCurrentAvatarItem().BradazaGuid = Bradaza.Catalog.GenerateBradazaGuid();
                    AvatarSlotCount = 0;

                    ToggleLoggedIn(false);

                    BradazaAssetCart.Instance.ClearOwnedAssets();
                    BaseFigure._instance.ResetAvatarState();
                    CameraControl.isEnabled = true;

                    if (done != null)
                        done();
                }, delegate (float progress)
                {
                });
            });
        });
    }

    /// <summary>
    /// Turning on fetches the avatar lists and, after a frame, marks the user logged in. With
    /// loggedOnLater the first user avatar's guid becomes current, or a new guid is made when there
    /// are none, and doneLoggingIn runs before initialLoginDone and the event. If the fetch reports
    /// failure nothing further runs, so SetLoggedIn and doneLoggingIn are not called.
    /// </summary>
    public void ToggleLoggedIn(bool on, bool loggedOnLater = false, System.Action doneLoggingIn = null)
    {
        // Disabled in both directions; nothing here enables it again.
        CancelLoginBtn.interactable = false;
        FiatCartStateControl.Instance.SetActive(on);
        loggedInToVRChat = on;
        if (on)
        {
            BradazaAppManager.GetAvatarLists(delegate (float progress, bool success)
            {
               if (success)
               {
                      WaitControl.WaitAFrame(delegate 
                      {
                          if (loggedOnLater)
                          {
                              var avatars = BradazaAppManager.GetUserAvatars();
                              Debug.LogError("User avatar Count is: " + avatars.Count);
                              if (BradazaAppManager.GetUserAvatars().Count > 0)
                              {
                                  // Takes the first key in the dictionary's enumeration order as
                                  // the avatar to show.
                                  var guidStr = BradazaAppManager.GetUserAvatars().Keys.ToList()[0];
                                  BradazaAppManager.GetCurrentAvatarItem().BradazaGuid = guidStr;
                                  BaseFigure._instance.currentUserGUID = guidStr;
                                  SetupAvatarDisplay();
                              }
                              else
                          {
                              BradazaAppManager.GetCurrentAvatarItem().BradazaGuid = Bradaza.Catalog.GenerateBradazaGuid();
                          }

                              if (doneLoggingIn != null)
                              doneLoggingIn();

                              initialLoginDone = true;
                              if (OnUserAvatarsRetrieved != null)
                                  OnUserAvatarsRetrieved();


                              SetLoggedIn();
                          }
                          else
                          {
                              initialLoginDone = true;
                              if (OnUserAvatarsRetrieved != null)
                                  OnUserAvatarsRetrieved();

                              SetLoggedIn();
                          }
                      }


                      );
                  }
              }, true);
        }
        else
        {
            // Clears the avatar list before raising the event, so subscribers see an empty list;
            // SetNeedsLogin then raises the login-changed event with false.
            initialLoginDone = false;

            BradazaAppManager.CleanUserAvatars();
            if (OnUserAvatarsRetrieved != null)
                OnUserAvatarsRetrieved();

            loggedInToVRChat = on;

            NameInput.text = string.Empty;

            SetNeedsLogin();
            SetupAvatarDisplay();
        }
    }

}
