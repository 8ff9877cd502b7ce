/*
 * Runs the snapshot window where the user picks an avatar slot and captures a thumbnail before
 * upload. SetupPicture clones the main camera into an off-screen camera that renders into a
 * 512×512 render texture, and builds one slot per available slot count from the user's avatars.
 * TakePicture renders that camera into AvatarImage. Save writes the typed name and a chosen or
 * fresh guid onto the current avatar, then starts the upload with AvatarImage. The send button
 * becomes usable only once both a slot has been picked and a picture taken. While the clone
 * exists, camera-controller events and LateUpdate keep it aligned with the main camera.
 * CleanUpPicture tears down the slots, the texture and the clone.
 */
using System.Collections.Generic;
using UnityEngine;
using Bradaza;
using Bradaza.Asset;
using BradazaImplementationFramework;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using System.Linq;
using System;

public class CaptureVRChatImage : MonoBehaviour
{
    public Button CaptureButton;
    public Button SendToVRChatButton;
    public RawImage ShutterImage;
    public Image AvatarImageSlot;
    public GameObject AvatarImageSlotParent;
    public Texture2D AvatarImage;
    /// <summary>
    /// Assigned in Start, so it refers to whichever instance started last.
    /// </summary>
    public static CaptureVRChatImage _instance;
    public RectTransform WindowObject;
    public Camera MainCamera;
    /// <summary>
    /// The cloned snapshot camera. It is null until SetupPicture runs and is destroyed in
    /// CleanUpPicture. The null checks in the event handlers and LateUpdate depend on Unity
    /// treating a destroyed object as null.
    /// </summary>
    private Camera camera;

    public ScrollRect Scroll;
    public GameObject AvatarSlotPrefab;
    public RectTransform LowerCenter;
    public RectTransform UpperCenter;
    public RectTransform CenterTop;

    public TMP_InputField NameInput;
    public CameraController cameraController;

    private int height;
    private int width;
    private int heightOffset;
    private List<GameObject> createdSlotItems = new List<GameObject>();
    private List<Image> slotBorders = new List<Image>();
    private bool isTweening;
    private int closestIndex = 0;
    private Tweener tweener;
    private RenderTexture rt;
    /// <summary>
    /// string.Empty means no slot has been chosen. "Empty" marks a chosen unused slot, and Save
    /// turns that into a new guid.
    /// </summary>
    private string currentSelectedGuid = string.Empty;
    private Sprite avatarImageStartingSprite;
    private bool hasTakenImage;
    private bool hasSelectedSlot;

    public void SetupPicture() {
        // Resets both readiness flags, so every session needs a new slot choice and a new picture
        // before sending.
        hasSelectedSlot = false;
        hasTakenImage = false;
        currentSelectedGuid = string.Empty;

        cameraController.isEnabled = false;
        AvatarImageSlot.sprite = avatarImageStartingSprite;
        SendToVRChatButton.interactable = false;
        TextMeshProUGUI text = SendToVRChatButton.GetComponentInChildren<TextMeshProUGUI>();
        text.color = Color.gray;

        height = Convert.ToInt32(this.WindowObject.GetComponentInParent<Canvas>().GetComponent<RectTransform>().sizeDelta.y);
        width = Convert.ToInt32(this.WindowObject.GetComponentInParent<Canvas>().GetComponent<RectTransform>().sizeDelta.x);
        // Instantiate copies the whole camera object, including its scripts and children. The
        // children are destroyed below, and the AudioListener is removed because Unity expects a
        // single active listener.
        GameObject snapCamera = Instantiate(MainCamera.gameObject);
        snapCamera.transform.SetParent(MainCamera.transform.parent);
        snapCamera.transform.localPosition = MainCamera.transform.localPosition;
        snapCamera.transform.localRotation = MainCamera.transform.localRotation;
        snapCamera.transform.localScale = MainCamera.transform.localScale;
        List<GameObject> objsToClean = new List<GameObject>();
        // Children are gathered into a list first, so the transform is not modified while it is
        // being enumerated.
        foreach(Transform child in snapCamera.transform)
        {
            objsToClean.Add(child.gameObject);
        }
        foreach(GameObject go in objsToClean)
        {
            Destroy(go);
        }
        Destroy(snapCamera.GetComponent<AudioListener>());
        camera = snapCamera.GetComponent<Camera>();
        // A 512×512 target with a 32-bit depth buffer. It is also shown in ShutterImage as the
        // live preview.
        rt = new RenderTexture(512, 512, 32);
        this.ShutterImage.texture = rt;
        camera.targetTexture = rt;
        // x comes from the character spinner position, while y and z keep the copied local values.
        camera.transform.localPosition = new Vector3(cameraController.GetCharacterSpinnerPos().x, camera.transform.localPosition.y, camera.transform.localPosition.z);
        camera.fieldOfView = MainCamera.fieldOfView;
        SetupSlots();
    }

    private void SetupSlots() {
        NameInput.text = BradazaAppManager.GetCurretnAvatarItemName();
        int numOfSlots = VRChatMenu._instance.AvatarSlotCount;
        SortedDictionary<string, CatalogEntry> avatarDict = BradazaAppManager.GetUserAvatars();
        List<CatalogEntry> avatarList = avatarDict.Values.ToList();
        // j runs from 0 to AvatarSlotCount − 1. The first avatarList.Count slots show avatars in
        // SortedDictionary key order, and the rest become unused slots. For example, 5 slots and 2
        // avatars give 2 filled slots and 3 "Unused Slot" entries.
        for (int i = numOfSlots, j = 0; j < i; j++) {
            GameObject slot = Instantiate(AvatarSlotPrefab, Vector3.zero, Quaternion.identity, Scroll.content.transform);
            // Child parts are found by GameObject name, with inactive objects included.
            Image border = slot.GetComponentsInChildren<Image>(true).Where(a => a.name == "Border").FirstOrDefault();
            border.enabled = false;
            slotBorders.Add(border);

            Button slotButton = slot.GetComponentInChildren<Button>();
            GameObject uploadingTextGO = slot.GetComponentsInChildren<TextMeshProUGUI>(true).Where(a => a.name == "UploadingText").FirstOrDefault().gameObject;
            uploadingTextGO.SetActive(false);
            LayoutElement le = slot.AddComponent<LayoutElement>();
            le.preferredWidth = 146;
            le.preferredHeight = 200;
            if (avatarList.Count > j) {
                string guid = avatarList[j].Guid;
                slot.name = guid;
                Image avatarImage = slot.GetComponentsInChildren<Image>(true).Where(a => a.name == "AvatarImage").FirstOrDefault();
                avatarImage.sprite = Sprite.Create(avatarList[j].Thumbnail, new Rect(0, 0, avatarList[j].Thumbnail.width, avatarList[j].Thumbnail.height), new Vector2(0.5f, 0.5f), 100);
                avatarImage.color = Color.white;
                TextMeshProUGUI textMeshPro = slot.GetComponentsInChildren<TextMeshProUGUI>(true).Where(a => a.name == "AvatarName").FirstOrDefault();
                textMeshPro.text = avatarList[j].Name;
                TextMeshProUGUI uploadingTextPersent = uploadingTextGO.GetComponentsInChildren<TextMeshProUGUI>(true).Where(a => a.name == "UploadingTextPercent").FirstOrDefault();
                // A slot whose avatar is still uploading starts non-interactable. The upload's
                // completion callback turns it back on.
                slotButton.interactable = !IsAvatarUploading(guid, slotButton, uploadingTextGO, uploadingTextPersent);

                // guid and border are declared inside the loop, so each listener captures its own
                // slot's values.
                slotButton.onClick.AddListener(() => { SelectionButton(border, guid); });
            }
            else {
                slot.name = "Empty";
                TextMeshProUGUI textMeshPro = slot.GetComponentsInChildren<TextMeshProUGUI>(true).Where(a => a.name == "AvatarName").FirstOrDefault();
                textMeshPro.text = "Unused Slot";
                slotButton.onClick.AddListener(() => { SelectionButton(border, "Empty"); });
            }
            createdSlotItems.Add(slot);
        }
        // Only recolours the first border; it stays disabled until a slot is clicked.
        if (slotBorders.Count > 0) {
            slotBorders[0].color = Color.black;
        }
        NameInput.Select();
    }

    /// <summary>
    /// Returns true and subscribes to progress updates when the guid is still being processed. The
    /// bar's x scale only ever grows, so out-of-order updates cannot move it backwards. For
    /// example, progress 0.427 sets x to 0.427 and the text to "42%", because the cast truncates.
    /// </summary>
    private bool IsAvatarUploading(string guid, Button button, GameObject uploadingText, TextMeshProUGUI textPercent) {
        if (VRChatAppNetwork._instance.IsAvatarBeingProcessed(guid)) {
            uploadingText.SetActive(true);
            VRChatAppNetwork._instance.GetAvatarUpdates(guid, (progress, status) => {
                if (textPercent != null) {
                    if (textPercent.transform.GetChild(0).localScale.x < progress) {
                        textPercent.transform.GetChild(0).localScale = new Vector3(progress, 0, 0);
                        float p = progress * 100;
                        int prog = (int)p;
                        textPercent.text = prog + "%";
                    }
                    
                }
            },
            (success) => {
                // The null check on uploadingText skips the update if the slot has already been
                // destroyed by CleanUpPicture.
                if (uploadingText != null) {
                    uploadingText.SetActive(false);
                    button.interactable = true;
                    if (textPercent != null) {
                        textPercent.text = string.Empty;
                    }
                }
            });

            return true;
        }

        return false;
    }

    /// <summary>
    /// Enables only the clicked slot's border and records its guid. Clicking again or clicking
    /// another slot simply moves the selection.
    /// </summary>
    private void SelectionButton(Image border, string guid)
    {
        foreach(Image img in slotBorders)
        {
            if(border == img)
            {
                img.enabled = true;
                currentSelectedGuid = guid;
            }
            else
            {
                img.enabled = false;
            }
        }
        hasSelectedSlot = true;
        // hasSelectedSlot was just set, so this depends only on whether a picture has been taken.
        if (hasSelectedSlot && hasTakenImage) {
            SendToVRChatButton.interactable = true;
            TextMeshProUGUI text = SendToVRChatButton.GetComponentInChildren<TextMeshProUGUI>();
            text.color = Color.white;
        }
    }

    /// <summary>
    /// Removes button listeners before destroying each slot, then empties both lists so the next
    /// SetupSlots starts fresh. Once the clone camera is destroyed, the position and FOV handlers
    /// return early.
    /// </summary>
    public void CleanUpPicture() {
        this.slotBorders.Clear();
        for (int i = 0; i < this.createdSlotItems.Count; i++)
        {
            // Listeners are cleared from every button under the slot being destroyed on each pass.
            Button[] buttons = this.createdSlotItems[i].GetComponentsInChildren<Button>();
            foreach (Button b in buttons)
            {
                b.onClick.RemoveAllListeners();
            }
            GameObject.Destroy(this.createdSlotItems[i]);
        }
        this.createdSlotItems.Clear();

        Destroy(rt);
        Destroy(camera.gameObject);

        this.AvatarImageSlot.sprite = null;
        this.NameInput.text = string.Empty;
    }

    /// <summary>
    /// Camera control is enabled only while the pointer is held on the snapshot window, so dragging
    /// there moves the view; releasing the pointer disables it again.
    /// </summary>
    public void OnSnapshotWindowPointerDown()
    {
        this.cameraController.isEnabled = true;
        Debug.Log("Is Enabled");
    }

    public void OnSnapshotWindowPointerUp()
    {
        this.cameraController.isEnabled = false;
        Debug.Log("Is Disabled");
    }

    public void ReTakePicture()
    {
        this.TakePicture();
    }

    /// <summary>
    /// The send button is usable only after a slot click, so currentSelectedGuid is set by then. An
    /// unused slot gets a newly generated guid; otherwise the upload replaces the selected avatar's
    /// guid.
    /// </summary>
    public void Save() {
        string uploadGuid = currentSelectedGuid;
        if(uploadGuid == "Empty") {
            uploadGuid = Catalog.GenerateBradazaGuid();
        }
        BradazaAppManager.GetCurrentAvatarItem().BradazaName = this.NameInput.text;
        BradazaAppManager.GetCurrentAvatarItem().BradazaGuid = uploadGuid;
        BaseFigure._instance.currentUserGUID = uploadGuid;
        VRChatMenu._instance.DoAvatarUpload(AvatarImage);
    }

    private void TakePicture()
    {
        hasTakenImage = true;
        Texture2D snapshot = new Texture2D(this.rt.height, this.rt.width, TextureFormat.RGB24, false);
        // Copies the main camera's current rotation and FOV right before rendering, so the
        // snapshot matches the view.
        this.camera.transform.rotation = this.MainCamera.transform.rotation;
        camera.fieldOfView = this.MainCamera.GetComponent<Camera>().fieldOfView;
        // RenderTexture.active is set so that ReadPixels reads from rt, and it is reset
        // afterwards.
        RenderTexture.active = this.rt;
        this.camera.Render();
        snapshot.ReadPixels(new Rect(0, 0, snapshot.height, snapshot.width), 0, 0);
        RenderTexture.active = null;
        int heightRect = System.Convert.ToInt32(this.UpperCenter.transform.GetComponent<GetPosition>().GetPixelPosition().y - this.LowerCenter.transform.GetComponent<GetPosition>().GetPixelPosition().y);

        float ratio = heightRect / this.CenterTop.transform.GetComponent<GetPosition>().GetPixelPosition().y;
        float topHeight = this.CenterTop.transform.GetComponent<GetPosition>().GetPixelPosition().y / 2;
        float lowerEdgeOfBand = topHeight - heightRect / 2f;
        Debug.Log(lowerEdgeOfBand);

        int height = Convert.ToInt32((float)this.rt.height * ratio);

        float deltaFromRefCenter = lowerEdgeOfBand / this.CenterTop.transform.GetComponent<GetPosition>().GetPixelPosition().y;
        Debug.Log("Ratio is: " + deltaFromRefCenter);
        int OriginX = Convert.ToInt32(deltaFromRefCenter * this.rt.height);
        Debug.Log("Real X: " + OriginX);

        float originFromCenter = this.LowerCenter.transform.GetComponent<GetPosition>().GetPixelPosition().y / this.CenterTop.transform.GetComponent<GetPosition>().GetPixelPosition().y;
        int OriginY = Convert.ToInt32(originFromCenter * this.rt.height);
        AvatarImage = new Texture2D(512, 512, TextureFormat.RGB24, false);
        // Copies a 512×512 block of the snapshot into a new AvatarImage and uploads it with Apply.
        // The temporary snapshot is then destroyed.
        AvatarImage.SetPixels(0, 0, 512, 512, snapshot.GetPixels(0, 0, 512, 512));
        AvatarImage.Apply();
        Destroy(snapshot);
        // Centre pivot at 100 pixels per unit, matching the slot thumbnails.
        Sprite snapshotSprite = Sprite.Create(AvatarImage, new Rect(0, 0, AvatarImage.width, AvatarImage.height), new Vector2(0.5f, 0.5f), 100);
        this.AvatarImageSlot.sprite = snapshotSprite;
        // From here the send button is unlocked only if a slot was already selected. Otherwise
        // SelectionButton unlocks it later.
        this.AvatarImageSlotParent.SetActive(true);

        if(hasSelectedSlot && hasTakenImage) {
            SendToVRChatButton.interactable = true;
            TextMeshProUGUI text = SendToVRChatButton.GetComponentInChildren<TextMeshProUGUI>();
            text.color = Color.white;
        }
    }

    void Start()
    {
        CaptureVRChatImage._instance = this;
        avatarImageStartingSprite = AvatarImageSlot.sprite;
        // Taking a picture again simply renders and replaces AvatarImage.
        CaptureButton.onClick.AddListener(TakePicture);
        SendToVRChatButton.onClick.AddListener(Save);
        cameraController.OnCameraPosUpdated += CameraPosUpdated;
        cameraController.OnFOVUpdated += FOVUpdated;
    }

    private void FOVUpdated(float fov)
    {
        if(camera == null)
        {
            return;
        }
        camera.fieldOfView = fov;
    }

    /// <summary>
    /// Follows the controller's x position but takes y from the main camera.
    /// </summary>
    private void CameraPosUpdated(float xPos)
    {
        if(camera == null)
        {
            return;
        }
        camera.transform.localPosition = new Vector3(xPos, MainCamera.transform.localPosition.y, camera.transform.localPosition.z);
    }

    /// <summary>
    /// Runs after Update every frame, so the clone copies the main camera's current vertical
    /// position.
    /// </summary>
    private void LateUpdate()
    {
        if(camera != null)
        {
            camera.transform.localPosition = new Vector3(camera.transform.localPosition.x, MainCamera.transform.localPosition.y, camera.transform.localPosition.z);
        }
    }
}
