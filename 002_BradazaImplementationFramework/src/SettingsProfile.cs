/*
 * Drives the profile page of the settings menu: it shows whether the user is logged in, builds one
 * avatar slot per owned avatar, and lets the user switch avatars. Setup creates the slot items and
 * marks any avatar still being processed with a live progress bar. A slot click goes to
 * AvatarSelected, which starts a load, and AvatarLoaded finishes it by writing currentSelected
 * into the current avatar item. Setup never removes earlier slots, so Close has to run before the
 * next Setup or the page shows a second set. The login button logs out or starts a login, and a
 * successful login rebuilds this page and the billing page.
 */
using Bradaza;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using System.Linq;
using UnityEngine.UI;
using BradazaImplementationFramework;

public class SettingsProfile : MonoBehaviour
{
    public TextMeshProUGUI username;
    public Button Logout;

    public GameObject AvatarSlotParent;
    public GameObject AvatarSlotPrefab;
    public GameObject LoadingObject;
    public CameraController cameraController;

    public CreditCardStatus statusPopup;

    public TextMeshProUGUI currentlyInUseText;

    public GameObject AvatarSlotHeader;

    private List<GameObject> CreatedAvatarSlotItems = new List<GameObject>();
    private List<Image> CreatedAvatarBorders = new List<Image>();
    /// <summary>
    /// "Empty" means no user avatar is chosen. AvatarSelected checks for it, and AvatarLoaded
    /// copies whatever this holds into the current avatar item and into BaseFigure.
    /// </summary>
    private string currentSelected = "Empty";

    public void Setup()
    {
        // Reset so that a pick from an earlier session does not carry over. It is set again below
        // only if a listed avatar matches the avatar in use.
        currentSelected = "Empty";

        if (VRChatMenu._instance.IsLoggedInToVRChat() == false)
        {
            username.text = "Not Logged In";
            Logout.GetComponentInChildren<TextMeshProUGUI>().text = "LOGIN";

            currentlyInUseText.text = string.Empty;

            AvatarSlotHeader.SetActive(false);

            return;
        }
        else
        {
            AvatarSlotHeader.SetActive(true);
        }

        // The slot count shown is the smaller of the slot limit and the number of owned avatars.
        // For example, 5 slots and 3 avatars give 3 slot items and "Currently In Use: 3/5".
        int avatarSlots = VRChatMenu._instance.AvatarSlotCount;

        username.text = "User: " + VRChatOAuthManager.Instance.currentUserName;

        var myAssets = BradazaAppManager.GetUserAvatars();
        if(myAssets.Count < avatarSlots)
        {
            avatarSlots = myAssets.Count;
        }

        var currentGUID = BradazaAppManager.GetCurrentAvatarGUID();

        var mylist = myAssets.Values.ToList();

        // The slot prefab must have children named "AvatarImage", "AvatarName" and
        // "UploadingText", with "UploadingTextPercent" under "UploadingText". FirstOrDefault
        // returns null for a missing one, and the following member access then throws.
        for (int i = 0; i < avatarSlots; i++)
        {
            var createdItem = GameObject.Instantiate(AvatarSlotPrefab, Vector3.zero, Quaternion.identity, AvatarSlotParent.transform);
            var button = createdItem.GetComponentInChildren<Button>();

            // Declared inside the loop body, so each button's listener captures its own GUID
            // rather than the shared loop index.
            var entry = mylist[i].Guid;
            createdItem.name = entry;

            if (currentGUID == mylist[i].Guid)
            {
                currentSelected = currentGUID;
            }

            var image = createdItem.GetComponentsInChildren<Image>(true).Where(a => a.name == "AvatarImage").FirstOrDefault();
            // The sprite covers the whole thumbnail, with a centred pivot and 100 pixels per unit.
            image.sprite = Sprite.Create(mylist[i].Thumbnail, new Rect(0.0f, 0.0f, mylist[i].Thumbnail.width, mylist[i].Thumbnail.height), new Vector2(0.5f, 0.5f), 100.0f);
            image.color = Color.white;

            var text = createdItem.GetComponentsInChildren<TextMeshProUGUI>(true).Where(a => a.name == "AvatarName").FirstOrDefault();
            text.text = mylist[i].Name;

            button.onClick.AddListener(() => AvatarSelected(entry));

            var textObject = createdItem.GetComponentsInChildren<TextMeshProUGUI>(true).Where(a => a.name == "UploadingText").FirstOrDefault();
            var textPercent = textObject.GetComponentsInChildren<TextMeshProUGUI>(true).Where(a => a.name == "UploadingTextPercent").FirstOrDefault();

            // Besides returning the status, this dims the image and subscribes to progress updates
            // for an avatar that is still being processed.
            bool avatarUploadingStatus = IsAvatarUploading(entry, textObject.gameObject, image, textPercent);
            textObject.gameObject.SetActive(avatarUploadingStatus);

            CreatedAvatarSlotItems.Add(createdItem);
        }

        currentlyInUseText.text = "Currently In Use: " + avatarSlots + "/" + VRChatMenu._instance.AvatarSlotCount;
        Logout.GetComponentInChildren<TextMeshProUGUI>().text = "LOGOUT";
    }

    /// <summary>
    /// Returns false and changes nothing if the avatar is not being processed. Otherwise it makes
    /// the image half transparent and registers two callbacks: one for progress and one for
    /// completion. Progress only ever grows the bar. For example, 0.42 sets the first child's x
    /// scale to 0.42 and the text to "42%", and a later 0.40 is ignored. Completion hides the
    /// label, restores full opacity and clears the percent text.
    /// </summary>
    private bool IsAvatarUploading(string guid, GameObject textObject, Image avatarImage, TextMeshProUGUI textPercent)
    {
        if (VRChatAppNetwork._instance.IsAvatarBeingProcessed(guid))
        {
            avatarImage.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);

            VRChatAppNetwork._instance.GetAvatarUpdates(guid, (progress, status) =>
            {
                if (textPercent != null)
                {
                    if (textPercent.transform.GetChild(0).localScale.x < progress)
                    {
                        textPercent.transform.GetChild(0).localScale = new Vector3(progress, textPercent.transform.GetChild(0).localScale.y, textPercent.transform.GetChild(0).localScale.z);

                        // The cast truncates, so 0.999 shows as "99%".
                        int displayNumber = (int)(progress * 100.0f);

                        textPercent.text = displayNumber + "%";
                    }
                }
            }, success =>
            {
                // Close may already have destroyed the slot. Unity's overloaded null comparison
                // then makes this false, so the callback does not touch destroyed objects.
                if (textObject != null)
                {
                    textObject.SetActive(false);
                    avatarImage.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

                    if (textPercent != null)
                    {
                        textPercent.text = string.Empty;
                    }
                }
            });

            return true;
        }

        return false;
    }

    /// <summary>
    /// Records the choice first, because AvatarLoaded reads currentSelected later. "Empty" resets
    /// the figure only when the avatar in use is one of the user's own; otherwise nothing happens.
    /// Any other GUID loads that avatar. Both paths show the loader and subscribe AvatarLoaded
    /// before starting the load, so a load event raised during the call is still caught.
    /// </summary>
    void AvatarSelected(string guid)
    {
        currentSelected = guid;

        var currentGUID = BradazaAppManager.GetCurrentAvatarGUID();

        if (guid == "Empty")
        {
            string vrchatAvatarInUseAsset = currentGUID;


            var myAssets = BradazaAppManager.GetUserAvatars();

            bool isAvatarBeingUsed = myAssets.ContainsKey(vrchatAvatarInUseAsset);

            if (isAvatarBeingUsed == true)
            {
                LoadingObject.SetActive(true);
                Debug.Log("Load up New Avatar");
                BaseFigure.OnAvatarLoaded += AvatarLoaded;

                BaseFigure._instance.ResetAvatarState();
            }
            else
            {
                Debug.Log("Selected empty again, Dont do anything!");
            }

            return;

        }
        else
        {
            LoadingObject.SetActive(true);
            Debug.Log("Load up Selected User Avatar");
            BaseFigure.OnAvatarLoaded += AvatarLoaded;
            BaseFigure._instance.ResetToAvatarFromGuid(guid);
        }
    }

    /// <summary>
    /// Unsubscribes itself so that loads started elsewhere do not run this handler again. It then
    /// stores the chosen GUID, refreshes the other figures and keeps camera control off while the
    /// settings panel is open.
    /// </summary>
    void AvatarLoaded()
    {
        LoadingObject.SetActive(false);
        BaseFigure.OnAvatarLoaded -= AvatarLoaded;
        BradazaImplementationFramework.BradazaAppManager.GetCurrentAvatarItem().BradazaGuid = currentSelected;
        BaseFigure._instance.currentUserGUID = currentSelected;

        // update the other figures
        VRChatMenu._instance.SetupAvatarDisplay();

        cameraController.isEnabled = false;
    }

    /// <summary>
    /// Removes every button listener in each slot before destroying it, then empties both lists so
    /// the next Setup starts from nothing.
    /// </summary>
    public void Close()
    {
        for (int i = 0; i < CreatedAvatarSlotItems.Count; i++)
        {
            var asdf = CreatedAvatarSlotItems[i].GetComponentsInChildren<Button>(true);

            foreach (var item in asdf)
            {
                item.onClick.RemoveAllListeners();
            }

            Destroy(CreatedAvatarSlotItems[i]);
        }

        CreatedAvatarSlotItems.Clear();
        CreatedAvatarBorders.Clear();
    }

    // Start is called before the first frame update
    void Start()
    {
        // Registered once. The button's label switches between LOGIN and LOGOUT, and the handler
        // picks its action from the current login state.
        Logout.onClick.AddListener(LogoutButtonClicked);
    }

    /// <summary>
    /// After logout completes, the profile slots and billing page are torn down, and the page is
    /// reset to the same look as the logged-out branch of Setup. SettingsBilling must sit on the
    /// same GameObject.
    /// </summary>
    void LogoutButtonClicked()
    {
        if (VRChatMenu._instance.IsLoggedInToVRChat() == true)
        {
            VRChatMenu._instance.LogoutVRChat(() =>
            {
                Close();

                GetComponent<SettingsBilling>().Close();

                cameraController.isEnabled = false;

                username.text = "Not Logged In";
                Logout.GetComponentInChildren<TextMeshProUGUI>().text = "LOGIN";

                currentlyInUseText.text = string.Empty;

                AvatarSlotHeader.SetActive(false);
            });
        }
        else
        {
            DoLogin();
        }
    }

    /// <summary>
    /// The done handler is attached before the "LOGGING IN..." popup opens. On success a chain of
    /// callbacks runs in order: update the coin balance, download assets for the main figures,
    /// query owned products, then switch to the logged-in state. Only at the end of that chain are
    /// the view reset, this page and billing set up, and the loader hidden.
    /// </summary>
    void DoLogin()
    {
        var loginJobRequest = VRChatOAuthManager.EnqueueInstancedNewRequest();
        loginJobRequest.mainThread = true;

        loginJobRequest.OnJobDone += job =>
        {
            if (job.wasSuccess == true)
            {
                statusPopup.TurnOff();
                LoadingObject.SetActive(true);

                // This local hides the username field inside the lambda.
                var username = loginJobRequest.vrchatUserName;
                VRChatMenu._instance.VRChatEmailDisplay.text = username;

                BradazaFiatCart.Instance.UpdateCoinBalance();

                BaseFigure._instance.DownloadAssetsForMainFigures(() =>
                {
                    BradazaAssetCart.Instance.QueryForProductsOwned(result =>
                    {
                        VRChatMenu._instance.ToggleLoggedIn(true, true, () =>
                        {
                            BaseFigure._instance.ResetView();

                            Setup();
                            GetComponent<SettingsBilling>().Setup();
                            LoadingObject.SetActive(false);
                        });
                    });
                }, progress => {});
            }
            else if (job.wasAborted == null || job.wasAborted == false)
            {
                statusPopup.TurnOff();
                statusPopup.Setup(false, string.Empty, "Login Failed. Please try logging in again to purchase items.", "OKAY", () => 
                {

                });
            }
        };

        statusPopup.Setup(false, string.Empty, "LOGGING IN...", "CANCEL", () =>
        {
            VRChatOAuthManager.Instance.CancelRequest();
        });
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
