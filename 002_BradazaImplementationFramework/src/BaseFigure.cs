/*
 * Drives a Unity avatar editor that loads a default or saved avatar, swaps between the male and
 * female figure of a base pairing, and feeds the editing UI the asset lists for the current rig.
 * DownloadAssetsForMainFigures must run first. Its coroutine refreshes the catalog, then walks
 * every category for the male and then the female rig to fill CatalogData, DownloadedData,
 * subcatMapData and AllAssets. LoadBaseSettings then matches the current avatar's rig to a pairing
 * and sets pairingIndex and isMale, which the gender swap and reset paths index with. Every load
 * goes through BradazaAppManager.EditAvatar and ends in DoneLoadingNewCharacter, which raises the
 * static OnAvatarLoaded event; each reset path subscribes a handler that removes itself on its
 * first call.
 */
using BradazaImplementationFramework;
using Bradaza;
using Bradaza.Asset;
using CollapsibleUI;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class BaseFigure : MonoBehaviour
{
    public Button maleButton;
    public GameObject maleSelectedHighlight;

    public Button femaleButton;
    public GameObject femaleSelectedHighlight;

    /// <summary>
    /// Index into baseFigurePairs for the current avatar; -1 means no usable pairing matched.
    /// GenderValueChanged, UpdateEntryForAvatar, DoneLoadingNewCharacter and both reset methods
    /// index the list with it, so they rely on LoadBaseSettings having found a pairing first.
    /// </summary>
    private int pairingIndex = -1;
    /// <summary>
    /// Assigned in Start, so it is unset before Start runs; if several instances start, the last
    /// one is the one reachable here.
    /// </summary>
    public static BaseFigure _instance;

    public UNOui_Animate MainPanel;
    public UNOui_Animate SidePanel;
    public Button SettingsButton;
    public Button SettingsButtonClose;
    /// <summary>
    /// Identity of the avatar being edited. DoneLoadingNewCharacter writes it back onto every
    /// freshly loaded avatar item, so swapping the figure keeps the same BradazaGuid; the reset
    /// handlers replace it with a newly generated one.
    /// </summary>
    public string currentUserGUID = string.Empty;
    /// <summary>
    /// Edited catalog entries cached per figure, keyed by the male or female rig id of the current
    /// pairing. A gender swap saves the outgoing figure here and reloads the incoming one from here
    /// if present, so each figure keeps its edits. LoadBaseSettings empties it.
    /// </summary>
    private Dictionary<string, CatalogEntry> avatarInfos = new Dictionary<string, CatalogEntry>();

    /// <summary>
    /// Rig id to the full asset paths found for that rig, each being a category folder plus an item
    /// key; ApplyGuids receives this list whenever the UI is refreshed.
    /// </summary>
    public Dictionary<string, List<string>> CatalogData = new Dictionary<string, List<string>>();
    /// <summary>
    /// Every item key of exactly 36 characters seen across both rigs, without duplicates; passed to
    /// DoProductSetup when shopping is enabled.
    /// </summary>
    public List<string> AllAssets = new List<string>();
    /// <summary>
    /// Keyed by the last segment of each asset path, so keys that repeat across folders, such as
    /// "None", share one slot and the last write wins.
    /// </summary>
    public Dictionary<string, bool> DownloadedData = new Dictionary<string, bool>();
    /// <summary>
    /// Item key to its subcategory. "None" items are stored under a composite key such as
    /// "None_Bottoms_M" so each subcategory and figure gets its own entry.
    /// </summary>
    public Dictionary<string, BradazaImplementationEnums.SubCategories> subcatMapData = new Dictionary<string, BradazaImplementationEnums.SubCategories>();
    /// <summary>
    /// True from the start of a gender swap until DoneLoadingNewCharacter finishes the load.
    /// </summary>
    public bool IsLoadingAvatar { get; private set; }

    public delegate void AvatarLoaded();
    /// <summary>
    /// Static, so handlers outlive any one instance; raised at the end of every avatar load, after
    /// isMale and the UI lists have been updated.
    /// </summary>
    public static event AvatarLoaded OnAvatarLoaded;
    /// <summary>
    /// Which figure of the pairing is current; DoneLoadingNewCharacter recomputes it from the
    /// loaded rig id.
    /// </summary>
    public bool isMale = false;
    /// <summary>
    /// While true, GenderValueChanged ignores requests; set during LoadBaseSettings and
    /// AvatarLoadedFromSaved.
    /// </summary>
    public bool intialLoad = false;

    public MobileEditAvatarView mobileEditAvatarView;
    public CameraController cameraController;



    /// <summary>
    /// One male/female pairing. maleGuid and femaleGuid hold rig ids, which are compared with the
    /// rig item's guid. The avatar ids select entries in the app avatar catalog. The mesh ids go
    /// with the rig ids into the per-subcategory asset lookups.
    /// </summary>
    [System.Serializable]
    public class BaseFigureMaleFemaleItem
    {
        public string maleGuid = string.Empty;
        public string femaleGuid = string.Empty;

        public string avatarMaleId = string.Empty;
        public string avatarFemaleId = string.Empty;

        public string meshIdMale = string.Empty;
        public string meshIdFemale = string.Empty;

        public BaseFigureMaleFemaleItem(string rigIDMale, string rigIDFemale, string maleAvatarGUID, string femaleAvatarGUID, string maleMeshId, string femaleMeshId)
        {
            maleGuid = rigIDMale;
            femaleGuid = rigIDFemale;
            avatarMaleId = maleAvatarGUID;
            avatarFemaleId = femaleAvatarGUID;

            meshIdMale = maleMeshId;
            meshIdFemale = femaleMeshId;
        }
    }

    /// <summary>
    /// Both entries share the same rig and mesh ids and differ only in their avatar ids.
    /// DownloadAssetsForMainFigures picks between them by vendor type. LoadBaseSettings keeps the
    /// last entry whose two avatar ids are both available, which is index 1 when both are.
    /// </summary>
    private List<BaseFigureMaleFemaleItem> baseFigurePairs = new List<BaseFigureMaleFemaleItem>()
    {
        new BaseFigureMaleFemaleItem("ce582b3b-dabf-42c6-88b7-d9931e2bc933",
        "b789d1cc-3376-473b-aafb-9aece3aa1610",
        "2679ae4c-412d-4d40-b6e7-1feb5da6b8b2",
        "9623bded-04a1-41a2-8d29-13b2429a183g",
        "2059414d-aeba-4de3-978b-68fdddafd45f",
        "a77fba63-1e86-4030-b68f-b94989836f79"),

        new BaseFigureMaleFemaleItem("ce582b3b-dabf-42c6-88b7-d9931e2bc933",
        "b789d1cc-3376-473b-aafb-9aece3aa1610",
        "2eb57ff5-bacc-4493-b659-efd026419751",
        "f4e1a71f-c9d2-4c26-9f9b-6acd6751a4ce",
        "2059414d-aeba-4de3-978b-68fdddafd45f",
        "a77fba63-1e86-4030-b68f-b94989836f79")
    };

    /// <summary>
    /// Returns the list itself rather than a copy, so callers that change it change the pairings
    /// used here.
    /// </summary>
    public List<BaseFigureMaleFemaleItem> GetBaseFigurePairData()
    {
        return baseFigurePairs;
    }


    void Start()
    {
        _instance = this;
        maleButton.onClick.AddListener(MaleSelected);
        femaleButton.onClick.AddListener(FemaleSelected);
        SettingsButton.onClick.AddListener(SettingsButtonClicked);
        SettingsButtonClose.onClick.AddListener(SettingsButtonCloseClicked);
    }

    /// <summary>
    /// Closing the fiat cart is the only effect; an already closed cart is left as it is.
    /// </summary>
    private void SettingsButtonClicked()
    {
        if(FiatCartStateControl.Instance.CurrentFiatCartState != FiatCartState.Closed)
        {
            FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.Closed;
        }
    }

    private void SettingsButtonCloseClicked()
    {
    }

    /// <summary>
    /// Keeps the two highlights mutually exclusive: exactly one is active after the call.
    /// </summary>
    private void SetMale(bool isTrue)
    {
        maleSelectedHighlight.SetActive(isTrue);
        femaleSelectedHighlight.SetActive(!isTrue);
    }

    /// <summary>
    /// Acts only when the female figure is current. Both buttons stay disabled until
    /// DoneLoadingNewCharacter re-enables them, so repeated clicks cannot start overlapping loads.
    /// The value 0 selects male because GenderValueChanged treats anything below 0.5 as male.
    /// </summary>
    private void MaleSelected()
    {
        if (isMale == false)
        {
            maleButton.interactable = false;
            femaleButton.interactable = false;
            GenderValueChanged(0);
        }
    }

    /// <summary>
    /// Mirror of MaleSelected: acts only when the male figure is current and passes 1, which
    /// GenderValueChanged reads as female.
    /// </summary>
    private void FemaleSelected()
    {
        if (isMale)
        {
            maleButton.interactable = false;
            femaleButton.interactable = false;
            GenderValueChanged(1);
        }
    }

    /// <summary>
    /// Keys not present in subcatMapData, including ones that were never looked up, return Unknown.
    /// </summary>
    public BradazaImplementationEnums.SubCategories GetGuidSubCat(string guid)
    {
        if(subcatMapData.ContainsKey(guid) == true)
        {
            return subcatMapData[guid];
        }
        return BradazaImplementationEnums.SubCategories.Unknown;
    }

    /// <summary>
    /// Does nothing, and keeps the current avatar, unless the guid is among the user's saved
    /// avatars. Otherwise it destroys the current avatar object and reloads from the saved entry.
    /// AvatarLoadedFromSaved then runs once when the load raises OnAvatarLoaded.
    /// </summary>
    public void ResetToAvatarFromGuid(string guid)
    {
        SortedDictionary<string, CatalogEntry> all = BradazaImplementationFramework.BradazaAppManager.GetUserAvatars();

        if(all.ContainsKey(guid) == false)
        {
            return;
        }

        GameObject currentAvatarItem = BradazaAppManager.GetCurrentAvatarItemGameObject();
        Destroy(currentAvatarItem);

        LoadUpAvatar(all[guid]);

        OnAvatarLoaded += AvatarLoadedFromSaved;
    }

    /// <summary>
    /// Shows the no-click panel and loading icon, which DoneLoadingNewCharacter hides again. It
    /// then replaces the current avatar with the one stored under the current avatar GUID.
    /// </summary>
    public void ResetToLastSaved()
    {
        string guidSaved = BradazaAppManager.GetCurrentAvatarGUID();

        FigureCheck._instance.NoClickPanel.SetActive(true);
        mobileEditAvatarView.LoadingIcon.On();

        GameObject currentAvatarItem = BradazaAppManager.GetCurrentAvatarItemGameObject();
        Destroy(currentAvatarItem);

        // The string overload goes straight to EditAvatar; unlike a first swap to a default
        // figure, it does not go through Load's download step.
        LoadUpAvatar(guidSaved);
        OnAvatarLoaded += AvatarLoadedFromSaved;
    }

    /// <summary>
    /// Reloads the default avatar of the current pairing for the current figure, discarding edits.
    /// The result differs from ResetAvatarState only in the handler run after loading.
    /// </summary>
    public void DoSoftAvatarReset()
    {
        FigureCheck._instance.NoClickPanel.SetActive(true);
        mobileEditAvatarView.LoadingIcon.On();

        // Starts from the male default and overrides it for the female figure, so isMale picks
        // which avatar id is used.
        string guidOfDefault = baseFigurePairs[pairingIndex].avatarMaleId;
        if (isMale == false)
        {
            guidOfDefault = baseFigurePairs[pairingIndex].avatarFemaleId;
        } 

        // The default id must exist in GetAppAvatars. LoadBaseSettings only accepts pairings whose
        // two ids appear in GetAppAvatarGuids.
        CatalogEntry entry = BradazaAppManager.GetAppAvatars()[guidOfDefault];

        GameObject currentAvatarItem = BradazaAppManager.GetCurrentAvatarItemGameObject();
        Destroy(currentAvatarItem);

        LoadUpAvatar(entry);

        OnAvatarLoaded += SoftResetAvatarLoaded;
    }

    /// <summary>
    /// One-shot handler: it unsubscribes first and gives the reloaded avatar a freshly generated
    /// guid, which also becomes currentUserGUID. It then refreshes the UI lists for its rig.
    /// </summary>
    void SoftResetAvatarLoaded()
    {
        OnAvatarLoaded -= SoftResetAvatarLoaded;

        AvatarItem currentAvatarItem = BradazaAppManager.GetCurrentAvatarItem();

        currentAvatarItem.BradazaGuid = Catalog.GenerateBradazaGuid();

        currentUserGUID = currentAvatarItem.BradazaGuid;
        string rigId = currentAvatarItem.BodyManager.GetRigItem().BradazaGuid;

        CollapsibleUIBridge._instance.ApplyGuids(CatalogData[rigId], isMale);
    
        mobileEditAvatarView.LoadingIcon.Off();
        FigureCheck._instance.NoClickPanel.SetActive(false);
    }

    /// <summary>
    /// Refreshes the UI lists for the current rig without reloading the avatar; CatalogData must
    /// already hold that rig.
    /// </summary>
    public void ResetView()
    {
        AvatarItem currentAvatarItem = BradazaAppManager.GetCurrentAvatarItem();
        string rigId = currentAvatarItem.BodyManager.GetRigItem().BradazaGuid;
        CollapsibleUIBridge._instance.ApplyGuids(CatalogData[rigId], isMale);
    }

    /// <summary>
    /// Same load as DoSoftAvatarReset, but NewBaseAvatarLoaded also restores the gender highlights
    /// and camera position after the load.
    /// </summary>
    public void ResetAvatarState()
    {
        FigureCheck._instance.NoClickPanel.SetActive(true);
        mobileEditAvatarView.LoadingIcon.On();

        string guidOfDefault = baseFigurePairs[pairingIndex].avatarMaleId;
        if (isMale == false)
        {
            guidOfDefault = baseFigurePairs[pairingIndex].avatarFemaleId;
        }

        CatalogEntry entry = BradazaAppManager.GetAppAvatars()[guidOfDefault];

        GameObject currentAvatarItem = BradazaAppManager.GetCurrentAvatarItemGameObject();
        Destroy(currentAvatarItem);

        LoadUpAvatar(entry);

        OnAvatarLoaded += NewBaseAvatarLoaded;
    }

    /// <summary>
    /// One-shot handler: it assigns a new guid to the reloaded base avatar, refreshes the UI lists,
    /// highlights the current figure and repositions the camera.
    /// </summary>
    void NewBaseAvatarLoaded()
    {
        OnAvatarLoaded -= NewBaseAvatarLoaded;

        AvatarItem currentAvatarItem = BradazaAppManager.GetCurrentAvatarItem();

        currentAvatarItem.BradazaGuid = Catalog.GenerateBradazaGuid();

        currentUserGUID = currentAvatarItem.BradazaGuid;
        string rigId = currentAvatarItem.BodyManager.GetRigItem().BradazaGuid;

        CollapsibleUIBridge._instance.ApplyGuids(CatalogData[rigId], isMale);


        if (isMale == true)
        {
            SetMale(true);
        }
        else
        {
            SetMale(false);
        }

        cameraController.UpdateCharacterPosition();
    }

    /// <summary>
    /// Runs after DoneLoadingNewCharacter has already set isMale from the loaded rig. The loaded
    /// avatar is cached as the entry for that figure, so a later gender swap can return to it.
    /// </summary>
    void AvatarLoadedFromSaved()
    {
        OnAvatarLoaded -= AvatarLoadedFromSaved;

        AvatarItem currentAvatarItem = BradazaAppManager.GetCurrentAvatarItem();

        currentUserGUID = currentAvatarItem.BradazaGuid;

        intialLoad = true;


        UpdateEntryForAvatar(currentAvatarItem);
        
        Debug.Log("is male is: " + isMale);
        if (isMale == true)
        {
            SetMale(true);
        }
        else
        {
            SetMale(false);
        }

        intialLoad = false;

        cameraController.UpdateCharacterPosition();
    }

    /// <summary>
    /// Slides the main panel, side panel and fiat cart in or out together and toggles BuyItem to
    /// match.
    /// </summary>
    public void TweenMainAndSidePanels(bool on)
    {
        if (on)
        {
            MainPanel.On();
            SidePanel.On();
            FiatCartStateControl.Instance.FiatCartAnimate.On();

            BuyItem._instance.ToggleTemp(true);
        }
        else
        {
            MainPanel.Off();
            SidePanel.Off();
            FiatCartStateControl.Instance.FiatCartAnimate.Off();

            BuyItem._instance.ToggleTemp(false);
        }
    }

    /// <summary>
    /// Prepares an edit session for the avatar that is already current. It shows the panels, clears
    /// the per-figure cache and finds the pairing whose rig matches the avatar's rig. intialLoad is
    /// held true throughout so no gender swap starts while the state is half set.
    /// </summary>
    public void LoadBaseSettings()
    {
        MainPanel.On();
        SidePanel.On();
        FiatCartStateControl.Instance.FiatCartAnimate.On();

        avatarInfos.Clear();

        intialLoad = true;

        maleButton.gameObject.SetActive(true);
        femaleButton.gameObject.SetActive(true);

        pairingIndex = -1;
        AvatarItem currentAvatarItem = BradazaAppManager.GetCurrentAvatarItem();

        currentUserGUID = currentAvatarItem.BradazaGuid;

        string rigId = currentAvatarItem.BodyManager.GetRigItem().BradazaGuid;
        // The last matching pairing wins. With both entries valid and a matching male rig, i = 0
        // sets pairingIndex 0 and i = 1 overwrites it with 1, with isMale true.
        for (int i = 0; i < baseFigurePairs.Count; i++)
        {
            var pairingData = baseFigurePairs[i];

            // A pairing is skipped unless both of its default avatar ids are available, so the
            // reset paths never look up a missing default.
            if(BradazaImplementationFramework.BradazaAppManager.GetAppAvatarGuids().Contains(pairingData.avatarMaleId) == false ||
                BradazaImplementationFramework.BradazaAppManager.GetAppAvatarGuids().Contains(pairingData.avatarFemaleId) == false)
            {
                continue;
            }

            if (pairingData.maleGuid == rigId)
            {
                pairingIndex = i;
                isMale = true;
            }
            else if (pairingData.femaleGuid == rigId)
            {
                pairingIndex = i;
                isMale = false;
            }
        }

        // The UI lists are applied before the pairing check, so they are filled even for a rig
        // that matches no pairing. CatalogData must already contain this rig from
        // GetAllGuidsForFigure.
        CollapsibleUIBridge._instance.ApplyGuids(CatalogData[rigId], isMale);

        // Without a pairing a swap has no other figure to load, so both gender buttons are hidden.
        if (pairingIndex < 0)
        {
            maleButton.gameObject.SetActive(false);
            femaleButton.gameObject.SetActive(false);
            return;
        }

        if (isMale == true)
        {
            SetMale(true);
        }
        else
        {
            SetMale(false);
        }

        intialLoad = false;
    }

    /// <summary>
    /// Swaps to the other figure of the current pairing: below 0.5 selects male, otherwise female.
    /// Before the current avatar object is destroyed, its edits are cached. The swap loads the
    /// cached entry for the new figure if there is one, else downloads and loads that figure's
    /// default avatar.
    /// </summary>
    void GenderValueChanged(float amount)
    {
        if (intialLoad == true)
        {
            return;
        }

        IsLoadingAvatar = true;

        mobileEditAvatarView.LoadingIcon.On();

        GameObject currentAvatarItem = BradazaAppManager.GetCurrentAvatarItemGameObject();

        AvatarItem currentAvatar = BradazaAppManager.GetCurrentAvatarItem();

        if (currentAvatar == null)
        {
            IsLoadingAvatar = false;
            return;
        }

        // This must come before isMale changes below, because UpdateEntryForAvatar files the entry
        // under the figure isMale still names, which is the outgoing one.
        UpdateEntryForAvatar(currentAvatar);

        Destroy(currentAvatarItem);

        string guid = string.Empty;

        CatalogEntry catalogInfo = null;

        if (amount < 0.5f)
        {
            isMale = true;
            Debug.Log("male selected");
            if(avatarInfos.ContainsKey(baseFigurePairs[pairingIndex].maleGuid) == true)
            {
                catalogInfo = avatarInfos[baseFigurePairs[pairingIndex].maleGuid];
            }
            else
            {
                // guid starts empty, so this simply assigns the default avatar id and marks the
                // path that needs a download.
                guid += baseFigurePairs[pairingIndex].avatarMaleId;
            }
           
        }
        else
        {
            isMale = false;
            Debug.Log("female selected");
            if (avatarInfos.ContainsKey(baseFigurePairs[pairingIndex].femaleGuid) == true)
            {
                catalogInfo = avatarInfos[baseFigurePairs[pairingIndex].femaleGuid];
            }
            else
            {
                guid += baseFigurePairs[pairingIndex].avatarFemaleId;
            }
        }

        SetMale(isMale);


        // A non-empty guid means no cached entry existed, so the assets are downloaded before
        // loading. Otherwise the cached entry is loaded directly.
        if (string.IsNullOrEmpty(guid) == false)
        {
            Debug.Log("Loading guid: " + guid);
            Load(guid);
        }
        else
        {
            LoadUpAvatar(catalogInfo);
        }
    }

    /// <summary>
    /// Stores the avatar's current state in avatarInfos under the rig id of the figure named by
    /// isMale. It reuses the cached entry if present, or creates a new one from the avatar, and
    /// updates it in place from the avatar item.
    /// </summary>
    void UpdateEntryForAvatar(AvatarItem avi)
    {
        CatalogEntry catalogInfo = null;
        string guid = null;
        if (isMale == true)
        {
            guid = baseFigurePairs[pairingIndex].maleGuid;
        }
        else
        {
            guid = baseFigurePairs[pairingIndex].femaleGuid;
        }


        if(avatarInfos.ContainsKey(guid))
        {
            catalogInfo = avatarInfos[guid];
        }

        if (catalogInfo == null)
        {
            catalogInfo = Catalog.CreateNewAvatarEntry(avi);
        }

        Catalog.UpdateCatalogEntryFromAvatarItem(catalogInfo, avi);

        avatarInfos[guid] = catalogInfo;
    }



    public void SetItemDownload(string guid)
    {
        DownloadedData[guid] = true;
    }

    public bool IsItemDownloaded(string guid)
    {
        if (DownloadedData.ContainsKey(guid))
        {
            return DownloadedData[guid];
        }
        return false;
    }

    /// <summary>
    /// Premium means listed as a product and not owned; an asset that is not a product is never
    /// premium.
    /// </summary>
    public bool IsItemPremium(string guid)
    {
        if(BradazaAssetCart.Instance.IsAProduct(guid) != null && BradazaAssetCart.Instance.DoIOwn(guid) == false)
        {
            return true;
        }
        return false;
    }

    public string GetAssetPrice(string guid)
    {
        return BradazaAssetCart.Instance.GetPriceForAsset(guid);
    }

    public bool IsItOwned(string guid)
    {
        return BradazaAssetCart.Instance.DoIOwn(guid);
    }

    /// <summary>
    /// Both overloads make the loaded avatar current, point the camera at it and finish through
    /// DoneLoadingNewCharacter; they differ only in whether EditAvatar gets an avatar id or a
    /// catalog entry.
    /// </summary>
    private void LoadUpAvatar(string guid)
    {
        BradazaAppManager.EditAvatar(guid, (avatar) =>
        {
            BradazaAppManager.SetCurrentAvatarItem(avatar);
            CameraManager.Instance.SetCameraTarget(avatar.transform);

            DoneLoadingNewCharacter();
        });

    }

    private void LoadUpAvatar(CatalogEntry info)
    {
        BradazaAppManager.EditAvatar(info, (avatar) =>
        {
            BradazaAppManager.SetCurrentAvatarItem(avatar);
            CameraManager.Instance.SetCameraTarget(avatar.transform);
            DoneLoadingNewCharacter();
        });
    }

    /// <summary>
    /// Common end of every load. It stamps currentUserGUID onto the new avatar item, derives isMale
    /// from its rig and refreshes the UI lists. Only then does it raise OnAvatarLoaded, so handlers
    /// see the updated state, and afterwards it re-enables the gender buttons.
    /// </summary>
    private void DoneLoadingNewCharacter()
    {
        IsLoadingAvatar = false;
        mobileEditAvatarView.ShowPanel();
        BradazaAppManager.GetCurrentAvatarItem().BradazaGuid = currentUserGUID;

        AvatarItem currentAvatarItem = BradazaAppManager.GetCurrentAvatarItem();
        string rigId = currentAvatarItem.BodyManager.GetRigItem().BradazaGuid;

        // Any rig other than the pairing's male rig counts as female.
        if (rigId == baseFigurePairs[pairingIndex].maleGuid)
        {
            isMale = true;
        }
        else
        {
            isMale = false;
        }

        CollapsibleUIBridge._instance.ApplyGuids(CatalogData[rigId], isMale);
     
        mobileEditAvatarView.LoadingIcon.Off();
        FigureCheck._instance.NoClickPanel.SetActive(false);

        if (OnAvatarLoaded != null)
            OnAvatarLoaded();

        maleButton.interactable = true;
        femaleButton.interactable = true;

        cameraController.UpdateCharacterPosition();
    }

    /// <summary>
    /// Loads only once the download reports isDone; intermediate progress values are not used.
    /// </summary>
    private void Load(string guid)
    {
        BradazaAppManager.DownloadAllAssetsForAvatar(guid, (progress, isDone) =>
        {
            if (isDone)
            {
                LoadUpAvatar(guid);
            }
        });
    }

    /// <summary>
    /// Picks the pairing used for the initial downloads from the platform's vendor type; vendor
    /// types other than the two tested keep index 0.
    /// </summary>
    public void DownloadAssetsForMainFigures(System.Action done, System.Action<float> progress)
    {
        int indexToUse = 0;

        if (VRSingleton<PlatformHandler>.Instance.vendorType == VendorType.VRChat)
        {
            indexToUse = 0;
        }
        else if (VRSingleton<PlatformHandler>.Instance.vendorType == VendorType.None)
        {
            indexToUse = 1;
        }



        StartCoroutine(GetMaleAndFemaleGuids(indexToUse, done, progress));
    }

    /// <summary>
    /// Runs strictly in order, each step waiting for the previous one: refresh the catalog, look up
    /// the first pairing's male rig and clear the cached data. It then waits for coin information,
    /// gathers the male lists, then the female lists, and sets up products. progress is called
    /// without a null check, so callers must pass one; done may be null.
    /// </summary>
    IEnumerator GetMaleAndFemaleGuids(int indexToUse, System.Action done, System.Action<float> progress)
    {
        var refreshJob = Catalog.Refresh();
        yield return refreshJob.WaitUntilDone();

        var searchJob = Catalog.FindAssetByGuid(baseFigurePairs[0].maleGuid);
        yield return searchJob.WaitUntilDone();

        // Cleared after the catalog refresh and before the rebuild, so lists from an earlier run
        // do not mix with the new ones.
        ResetDataState();

        bool getCoinProducts = false;
        BradazaFiatCart.Instance.GetCoinInformation((results) =>
        {
            getCoinProducts = true;
        });

        yield return new WaitUntil(() => getCoinProducts == true);


        bool doneMale = false;
        GetAllGuidsForFigure(baseFigurePairs[indexToUse].maleGuid, baseFigurePairs[indexToUse].meshIdMale, () =>
        {
            doneMale = true;
        }, true);
        // Each progress value is reported as its step starts, before the wait for it to finish.
        progress(0.915f);
        yield return new WaitUntil(() => doneMale == true);


        bool doneFemale = false;
        GetAllGuidsForFigure(baseFigurePairs[indexToUse].femaleGuid, baseFigurePairs[indexToUse].meshIdFemale, () =>
        {
            doneFemale = true;
        }, false);
        progress(0.93f);

        yield return new WaitUntil(() => doneFemale == true);

        // Copies the colors of the first real Physique item that has any onto the key "None_" plus
        // the subcategory name, "None_Physique". Keys containing "None_" are the composite none
        // entries and are skipped.
        var selected = subcatMapData.Where(a => a.Value == BradazaImplementationEnums.SubCategories.Physique).ToList();
        foreach (KeyValuePair<string, BradazaImplementationEnums.SubCategories> pair in selected)
        {
            if (pair.Key.Contains("None_") == false)
            {
                var colorInfos = BradazaColorManager.Instance().GetColors(pair.Key);

                if (colorInfos != null)
                {
                    BradazaColorManager.Instance().AddColors("None_" + BradazaImplementationEnums.SubCategories.Physique, colorInfos);
                    break;
                }
            }
        }


        progress(0.935f);

        bool doneGettingProducts = false;
        // With shopping off, product setup is skipped and the wait below passes at once.
        if (BradazaAppManager.DoShopping == false)
        {
            doneGettingProducts = true;
        }
        else
        {
            BradazaAssetCart.Instance.DoProductSetup(AllAssets, () =>
            {
                doneGettingProducts = true;
            });
        }

        yield return new WaitUntil(() => doneGettingProducts == true);

        progress(0.945f);

        Debug.Log("Done downloading for avatars");
        if (done != null)
            done();
    }

    /// <summary>
    /// Maps a subcategory to its folder path, ending in "/" so an item key can be appended. Tops
    /// gives "Wardrobe/Clothing/Tops/" and an item key "X" becomes "Wardrobe/Clothing/Tops/X".
    /// Subcategories not listed, as well as AllCollections and SkinColor, give an empty path, and
    /// GetAllGuidsForFig skips those.
    /// </summary>
    public string GetPathfromCat(BradazaImplementationEnums.SubCategories subcatType)
    {
        string finalPath = string.Empty;
        switch (subcatType)
        {
            case BradazaImplementationEnums.SubCategories.Bottoms:
                finalPath = "Wardrobe/Clothing/Bottoms/";
                break;
            case BradazaImplementationEnums.SubCategories.Tops:
                finalPath = "Wardrobe/Clothing/Tops/";
                break;
            case BradazaImplementationEnums.SubCategories.Arms:
                finalPath = "Wardrobe/Clothing/Arms/";
                break;
            case BradazaImplementationEnums.SubCategories.Headwear:
                finalPath = "Wardrobe/Clothing/Headwear/";
                break;
            case BradazaImplementationEnums.SubCategories.Footwear:
                finalPath = "Wardrobe/Clothing/Footwear/";
                break;
            case BradazaImplementationEnums.SubCategories.Facewear:
                finalPath = "Wardrobe/Accessories/Facewear/";
                break;
            case BradazaImplementationEnums.SubCategories.Accessories:
                finalPath = "Wardrobe/Accessories/Earrings/";
                break;
            case BradazaImplementationEnums.SubCategories.LipPiercings:
                finalPath = "Wardrobe/Accessories/Lips/";
                break;
            case BradazaImplementationEnums.SubCategories.NosePiercings:
                finalPath = "Wardrobe/Accessories/Nose/";
                break;
            case BradazaImplementationEnums.SubCategories.EyebrowPiercings:
                finalPath = "Wardrobe/Accessories/Eyebrow/";
                break;
            case BradazaImplementationEnums.SubCategories.CheekPiercings:
                finalPath = "Wardrobe/Accessories/Cheeks/";
                break;
            case BradazaImplementationEnums.SubCategories.FullBodyTattoos:
                finalPath = "Appearance/Body/Skin/";
                break;
            case BradazaImplementationEnums.SubCategories.Tattoos:
                finalPath = "Wardrobe/Tattoos/On Body/";
                break;
            case BradazaImplementationEnums.SubCategories.Fullface:
                finalPath = "Wardrobe/Tattoos/Full Face/";
                break;
            case BradazaImplementationEnums.SubCategories.Scars:
                finalPath = "Wardrobe/Tattoos/Scars/";
                break;
            case BradazaImplementationEnums.SubCategories.Marks:
                finalPath = "Wardrobe/Tattoos/Marks/";
                break;
            case BradazaImplementationEnums.SubCategories.EyeShadow:
                finalPath = "Wardrobe/Makeup/Eye Shadow/";
                break;
            case BradazaImplementationEnums.SubCategories.Blush:
                finalPath = "Wardrobe/Makeup/Blush/";
                break;
            case BradazaImplementationEnums.SubCategories.Lips:
                finalPath = "Wardrobe/Makeup/Lips/";
                break;
            case BradazaImplementationEnums.SubCategories.Nailpolish:
                finalPath = "Wardrobe/Makeup/Nail Polish/";
                break;
            case BradazaImplementationEnums.SubCategories.EyeLiner:
                finalPath = "Wardrobe/Makeup/Eye Liner/";
                break;
            case BradazaImplementationEnums.SubCategories.AllCollections:
                finalPath = string.Empty;
                break;
            case BradazaImplementationEnums.SubCategories.Physique:
                finalPath = "Appearance/Body/Physique/";
                break;
            case BradazaImplementationEnums.SubCategories.SkinColor:
                finalPath = string.Empty; //no asset only color
                break;
            case BradazaImplementationEnums.SubCategories.Head:
                finalPath = "Appearance/Head/Head/";
                break;
            case BradazaImplementationEnums.SubCategories.Eyes:
                finalPath = "Appearance/Head/Eyes/";
                break;
            case BradazaImplementationEnums.SubCategories.EyeColor:
                finalPath = "Appearance/Head/Eye Style/";
                break;
            case BradazaImplementationEnums.SubCategories.Nose:
                finalPath = "Appearance/Head/Nose/";
                break;
            case BradazaImplementationEnums.SubCategories.Mouth:
                finalPath = "Appearance/Head/Mouth/";
                break;
            case BradazaImplementationEnums.SubCategories.Ears:
                finalPath = "Appearance/Head/Ears/";
                break;
            case BradazaImplementationEnums.SubCategories.Hair:
                finalPath = "Appearance/Hair/Hair/";
                break;
            case BradazaImplementationEnums.SubCategories.Eyebrows:
                finalPath = "Appearance/Hair/Eyebrows/";
                break;
            case BradazaImplementationEnums.SubCategories.Beards:
                finalPath = "Appearance/Hair/Beards/";
                break;
            case BradazaImplementationEnums.SubCategories.Mustaches:
                finalPath = "Appearance/Hair/Mustaches/";
                break;
        }

        return finalPath;
    }

    /// <summary>
    /// Adds a "None" path marked true for the listed subcategories and returns the same dictionary
    /// it was given, changed in place; other subcategories leave it untouched.
    /// </summary>
    Dictionary<string, bool> SpecialCaseResults(BradazaImplementationEnums.SubCategories subcatType, Dictionary<string, bool> results)
    {
        switch (subcatType)
        {
            case BradazaImplementationEnums.SubCategories.FacialHair:
                results["Appearance/Hair/Facial Hair/None"] = true;
                break;
            case BradazaImplementationEnums.SubCategories.Hair:
                results["Appearance/Hair/Hair/None"] = true;
                break;
            case BradazaImplementationEnums.SubCategories.Headwear:
                results["Wardrobe/Clothing/Headwear/None"] = true;
                break;
            case BradazaImplementationEnums.SubCategories.Arms:
                results["Wardrobe/Clothing/Arms/None"] = true;
                break;
            case BradazaImplementationEnums.SubCategories.Footwear:
                results["Wardrobe/Clothing/Footwear/None"] = true;
                break;
            case BradazaImplementationEnums.SubCategories.Facewear:
                results["Wardrobe/Accessories/Facewear/None"] = true;
                break;
            case BradazaImplementationEnums.SubCategories.Earrings:
                results["Wardrobe/Accessories/Earrings/None"] = true;
                break;
        }

        return results;
    }

    /// <summary>
    /// Asks for the items of every subcategory that has a folder path, for the given rig and mesh,
    /// and collects two maps. One goes from full path to the lookup's flag for that item; the other
    /// goes from item key to subcategory. The isMale parameter hides the field and only chooses the
    /// M or F suffix of none keys. The callback receives both maps once every subcategory has
    /// answered.
    /// </summary>
    IEnumerator GetAllGuidsForFig(string rigId, string meshId, bool isMale, System.Action<Dictionary<string, bool>, Dictionary<string, BradazaImplementationEnums.SubCategories>> returnedList)
    {
        Dictionary<string, bool> finalPathList = new Dictionary<string, bool>();
        Dictionary<string, BradazaImplementationEnums.SubCategories> subcatMapping = new Dictionary<string, BradazaImplementationEnums.SubCategories>();

        var catValues = System.Enum.GetValues(typeof(BradazaImplementationEnums.Categories));
        foreach (BradazaImplementationEnums.Categories cat in catValues)
        {
            List<BradazaImplementationEnums.SubCategories> subCategoryNames = BradazaImplementationEnums.GetSubCategoryListFromCategory(cat);
            foreach (BradazaImplementationEnums.SubCategories subcatType in subCategoryNames)
            {
                string finalPath = GetPathfromCat(subcatType);
                if (string.IsNullOrEmpty(finalPath) == false)
                {
                    bool done = false;
                    BradazaAppManager.GetItemGUIDSInSubCategory(subcatType, (result) =>
                    {
                        foreach(var item in result)
                        {
                            // 36 is the length of a hyphenated GUID string, so only GUID-shaped
                            // keys count as assets.
                            if(item.Key.Length == 36)
                            {
                                if (AllAssets.Contains(item.Key) == false)
                                {
                                    AllAssets.Add(item.Key);
                                }
                            }
                            
                        }

                        // Keys are sorted and "None" is moved to the front, so it is processed
                        // first.
                        List<string> keys = result.Keys.ToList();
                        keys.Sort();

                        var noneEntry = keys.Where(a => a == "None").FirstOrDefault();

                        if (noneEntry != null)
                        {
                            keys.Remove(noneEntry);
                            keys.Insert(0, "None");
                        }

                        foreach (string key in keys)
                        {
                            string entry = finalPath + key;

                            // "None" items get a composite key, so None under Bottoms for the
                            // female figure becomes "None_Bottoms_F"; other keys map to their
                            // subcategory by themselves.
                            if (key == "None")
                            {
                                string genderKey = "M";
                                if (isMale == false)
                                {
                                    genderKey = "F";
                                }
                                subcatMapping[key + "_" + subcatType + "_" + genderKey] = subcatType;
                            }
                            else
                            {
                                subcatMapping[key] = subcatType;
                            }

                            finalPathList[entry] = result[key];

                        }
                        done = true;
                    }, rigId, meshId);
                    // Waits for each subcategory's answer before the next request, so the lookups
                    // run one at a time.
                    yield return new WaitUntil(() => done == true);
                }

            }
        }

        if (returnedList != null)
        {
            returnedList(finalPathList, subcatMapping);
        }

        yield return null;
    }


    /// <summary>
    /// avatarInfos is not cleared here; only the downloaded lists are.
    /// </summary>
    public void ResetDataState()
    {
        
        CatalogData.Clear();

        DownloadedData.Clear();

        subcatMapData.Clear();

        AllAssets.Clear();
    }

    /// <summary>
    /// Runs GetAllGuidsForFig and merges its results into the shared data. The rig's path list
    /// replaces any earlier one, and each path's flag goes into DownloadedData under its last
    /// segment. For example "Wardrobe/Clothing/Tops/X" stores under "X" and every ".../None" path
    /// under "None".
    /// </summary>
    void GetAllGuidsForFigure(string rigId, string meshId, System.Action done, bool isMale)
    {
        StartCoroutine(GetAllGuidsForFig(rigId, meshId, isMale, (args1, args2) =>
        {
            CatalogData[rigId] = args1.Keys.ToList();
            foreach (KeyValuePair<string, bool> pair in args1)
            {
                string[] split = pair.Key.Split('/');
                DownloadedData[split[split.Count() - 1]] = pair.Value;
            }

            foreach (KeyValuePair<string, BradazaImplementationEnums.SubCategories> pair in args2)
            {
                subcatMapData[pair.Key] = pair.Value;
            }

            if (done != null)
                done();

        }));
    }

    /// <summary>
    /// Moves the camera to the body area for a subcategory; subcategories in none of the lists
    /// leave the camera as it is.
    /// </summary>
    public void FocusCameraOnFeature(BradazaImplementationEnums.SubCategories inType)
    {
        List<BradazaImplementationEnums.SubCategories> reset = new List<BradazaImplementationEnums.SubCategories>() { BradazaImplementationEnums.SubCategories.Physique, BradazaImplementationEnums.SubCategories.AllCollections };
        List<BradazaImplementationEnums.SubCategories> body = new List<BradazaImplementationEnums.SubCategories>() { BradazaImplementationEnums.SubCategories.SkinColor };
        List<BradazaImplementationEnums.SubCategories> head = new List<BradazaImplementationEnums.SubCategories>() { BradazaImplementationEnums.SubCategories.EyeShadow, BradazaImplementationEnums.SubCategories.Head, BradazaImplementationEnums.SubCategories.Eyes, BradazaImplementationEnums.SubCategories.Hair, BradazaImplementationEnums.SubCategories.Eyebrows, BradazaImplementationEnums.SubCategories.EyeColor, BradazaImplementationEnums.SubCategories.Mouth, BradazaImplementationEnums.SubCategories.Makeup, BradazaImplementationEnums.SubCategories.Scars, BradazaImplementationEnums.SubCategories.Blush };

        List<BradazaImplementationEnums.SubCategories> face = new List<BradazaImplementationEnums.SubCategories>() { BradazaImplementationEnums.SubCategories.EyeLiner, BradazaImplementationEnums.SubCategories.Ears, BradazaImplementationEnums.SubCategories.Nose, BradazaImplementationEnums.SubCategories.Headwear, BradazaImplementationEnums.SubCategories.FacialHair, BradazaImplementationEnums.SubCategories.Accessories, BradazaImplementationEnums.SubCategories.Facewear, BradazaImplementationEnums.SubCategories.Fullface, BradazaImplementationEnums.SubCategories.Marks, BradazaImplementationEnums.SubCategories.Lips, BradazaImplementationEnums.SubCategories.CheekPiercings, BradazaImplementationEnums.SubCategories.EyebrowPiercings, BradazaImplementationEnums.SubCategories.LipPiercings, BradazaImplementationEnums.SubCategories.NosePiercings };

        List<BradazaImplementationEnums.SubCategories> tops = new List<BradazaImplementationEnums.SubCategories>() { BradazaImplementationEnums.SubCategories.Tops };

        List<BradazaImplementationEnums.SubCategories> tflips = new List<BradazaImplementationEnums.SubCategories>() {  BradazaImplementationEnums.SubCategories.Tattoos};


        List<BradazaImplementationEnums.SubCategories> hands = new List<BradazaImplementationEnums.SubCategories>() { BradazaImplementationEnums.SubCategories.Arms, BradazaImplementationEnums.SubCategories.Nailpolish };

        List<BradazaImplementationEnums.SubCategories> legs = new List<BradazaImplementationEnums.SubCategories>() { BradazaImplementationEnums.SubCategories.Bottoms };
        List<BradazaImplementationEnums.SubCategories> feet = new List<BradazaImplementationEnums.SubCategories>() { BradazaImplementationEnums.SubCategories.Footwear };

        List<BradazaImplementationEnums.SubCategories> eyeColor = new List<BradazaImplementationEnums.SubCategories>() { BradazaImplementationEnums.SubCategories.EyeColor };

        // The lists are tested in order and the first match decides. EyeColor appears in the head
        // list as well, so it targets "Head".
        if (reset.Contains(inType))
        {
            CameraManager.Instance.ResetCamera(false);
        }
        else if (body.Contains(inType))
        {
            CameraBoneTarget.Instance.TargetBodyPart("Body");
        }
        else if (head.Contains(inType))
        {
            CameraBoneTarget.Instance.TargetBodyPart("Head");
        }
        else if (face.Contains(inType))
        {
            CameraBoneTarget.Instance.TargetBodyPart("Face");
        }
        else if (tops.Contains(inType))
        {
            CameraBoneTarget.Instance.TargetBodyPart("Tops");
        }
        else if (tflips.Contains(inType))
        {
            CameraBoneTarget.Instance.TargetBodyPart("Decals");
        }
        else if (hands.Contains(inType))
        {
            CameraBoneTarget.Instance.TargetBodyPart("Arms");
        }
        else if (legs.Contains(inType))
        {
            CameraBoneTarget.Instance.TargetBodyPart("Bottoms");
        }
        else if (feet.Contains(inType))
        {
            CameraBoneTarget.Instance.TargetBodyPart("Feet");
        }
        else if (eyeColor.Contains(inType))
        {
            CameraBoneTarget.Instance.TargetBodyPart("EyeColor");
        }
    }

  
}
