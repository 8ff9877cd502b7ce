/*
 * Builds the saving, sharing, VRChat-capture and export components in code. Each one sits on a new
 * GameObject, and Fill is given the names of the fields to supply. References that Fill does not
 * set are assigned by hand afterwards: the main camera, the camera controller, the shared
 * avatar-slot template, popups and lists. One slot template serves both SettingsProfile and the
 * capture window. The capture window's guides are placed in screen pixels, which match the
 * canvas's units once the UI camera is set up.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    // The scene's objects of saving, sharing, sending to VRChat, the reset, screenshots and the export:
    // the VRChat capture window with its avatar slots, the height slider, the pose helper, the reset
    // popup, the screenshot helpers, and the fields of the share and export screens. Part of
    // AppScene.CreateObjects.
    public sealed partial class AppScene
    {
        void CreateSaveShareObjects(Camera mainCamera, CameraController cameraController, VRChatMenu menu, SettingsProfile profile,
                                    DesktopShareView share, DesktopExportView export)
        {
            // The cart gets no status popup of its own and uses the menu's.
            Fill(new GameObject("AssetUploadCart").AddComponent<AssetUploadCart>(), "MainPanel", "ItemCountText", "TotalText", "BuyButton",
                "CancelButton", "ProcessingObject").statusPopup = menu.statusPopup;
            Fill(new GameObject("HeightTextUpdate").AddComponent<HeightTextUpdate>(), "InputSlider", "MetricText", "ImperialText", "MetricButton", "ImperialButton");
            // PoseHelper is given an empty, non-null Items list.
            new GameObject("PoseHelper").AddComponent<PoseHelper>().Items = new List<PoseHelperItem>();
            // ResetAvatar uses the same camera controller that is later handed to the capture
            // window.
            Fill(new GameObject("ResetAvatar").AddComponent<ResetAvatar>(), "ResetButton", "ResetConfirmPopup", "CancelButton", "ConfirmButton").cameraControl = cameraController;
            new GameObject("takeScreen").AddComponent<takeScreen>();
            new GameObject("TransparencyCaptureToFile").AddComponent<TransparencyCaptureToFile>();

            // The canvas as the screen sees it (1920x1080 through an orthographic UI camera: a
            // canvas point (x, y) is the screen pixel (x, y)); the capture window's guides sit on it.
            var uiCamera = new GameObject("UICamera").AddComponent<Camera>();
            // The UI camera is disabled, so it renders nothing. It serves only as the canvas's
            // worldCamera.
            uiCamera.enabled = false;
            uiCamera.orthographic = true;
            // On a 1920x1080 screen the size is 540 and the camera sits at (960, 540, -10). Its
            // view then spans x 0 to 1920 and y 0 to 1080, the same as the canvas's pixel
            // coordinates.
            uiCamera.orthographicSize = Screen.height / 2f;
            uiCamera.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, -10f);
            canvas.GetComponent<Canvas>().worldCamera = uiCamera;
            ((RectTransform)canvas).sizeDelta = new Vector2(Screen.width, Screen.height);

            // One avatar slot (SettingsProfile's and the capture window's lists instantiate it).
            var slot = new GameObject("AvatarSlot", typeof(RectTransform), typeof(Image), typeof(Button));
            // The template is kept outside the canvas under its own Prefabs holder, and the lists
            // instantiate copies of it.
            slot.transform.SetParent(new GameObject("Prefabs").transform, false);
            foreach (var part in new[] { "Border", "AvatarImage" })
                new GameObject(part, typeof(RectTransform), typeof(Image)).transform.SetParent(slot.transform, false);
            new GameObject("AvatarName", typeof(RectTransform), typeof(TextMeshProUGUI)).transform.SetParent(slot.transform, false);
            var uploading = new GameObject("UploadingText", typeof(RectTransform), typeof(TextMeshProUGUI)).transform;
            uploading.SetParent(slot.transform, false);
            var percent = new GameObject("UploadingTextPercent", typeof(RectTransform), typeof(TextMeshProUGUI)).transform;
            // Each copy has Border, AvatarImage, AvatarName and UploadingText, with
            // UploadingTextPercent under UploadingText and Bar under UploadingTextPercent.
            percent.SetParent(uploading, false);
            new GameObject("Bar", typeof(RectTransform)).transform.SetParent(percent, false);
            // The same slot object is handed to the capture window below, so both lists copy one
            // template.
            profile.AvatarSlotPrefab = slot;

            Fill(menu, "MainPictureObject", "CollapseButton", "CategoryButtons", "ImageCaptureButtons", "namePanel", "BodyCategoryButton",
                "Processing", "AvatarProgressBar", "SubmitStatusPopup", "SubmitStatusMainText", "SubmitStatusSubText");
            var capture = Fill(new GameObject("CaptureVRChatImage").AddComponent<CaptureVRChatImage>(), "CaptureButton", "SendToVRChatButton",
                "ShutterImage", "AvatarImageSlot", "AvatarImageSlotParent", "WindowObject", "Scroll", "LowerCenter", "UpperCenter", "CenterTop", "NameInput");
            capture.MainCamera = mainCamera;
            capture.cameraController = cameraController;
            capture.AvatarSlotPrefab = slot;
            // The scroll's content is set to the scroll object's own RectTransform.
            capture.Scroll.content = capture.Scroll.GetComponent<RectTransform>();
            // This gives the Send to VRChat button a TextMeshPro child for its label.
            new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI)).transform.SetParent(capture.SendToVRChatButton.transform, false);
            float y = 1000f;
            // The guides are placed at the horizontal centre, for example x 960 on a 1920-wide
            // screen, at y values that do not depend on the screen height. CenterTop sits at 1000,
            // UpperCenter 200 lower at 800, and LowerCenter 600 lower at 200.
            foreach (var guide in new[] { capture.CenterTop, capture.UpperCenter, capture.LowerCenter })
            {
                guide.gameObject.AddComponent<GetPosition>();
                guide.localPosition = new Vector3(Screen.width / 2f, y, 0f);
                y -= guide == capture.CenterTop ? 200f : 600f;
            }

            // The share screen (photoshoot cameras, backdrops, the 3D camera's post-processing).
            Fill(share, "SharePanel", "RPOPanel", "GunterShareName", "AvatarHolderSpinner", "SparklyThingsAtFeet", "FloorLines", "ExitShareButton",
                "ShareIt", "ChangeBackground", "ChangePose", "NoClickPanel", "LoadingPanel", "AvatarName");
            // The spinner gets a child named Holder.
            new GameObject("Holder").transform.SetParent(share.AvatarHolderSpinner.transform, false);
            share.ThreeDCamera = mainCamera;
            // The share screen uses the UnityEngine.PostProcessing behaviour with a new, empty
            // profile. This is separate from the PostProcessLayer that the quality setting toggles
            // on Main Camera.
            mainCamera.gameObject.AddComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().profile =
                ScriptableObject.CreateInstance<UnityEngine.PostProcessing.PostProcessingProfile>();
            share.photoShootObjectMale = new GameObject("PhotoshootMale").AddComponent<Photoshoot>();
            share.photoShootObjectFemale = new GameObject("PhotoshootFemale").AddComponent<Photoshoot>();
            // Both photoshoots, like the share screen's 3D camera, use the main camera.
            share.photoShootObjectMale.cam = share.photoShootObjectFemale.cam = mainCamera;
            // Each photoshoot gets one default item.
            share.photoShootObjectMale.photoshoot = new[] { new Photoshoot.PhotoshootItem() };
            share.photoShootObjectFemale.photoshoot = new[] { new Photoshoot.PhotoshootItem() };
            // With an empty array, the share screen has no objects to toggle.
            share.ThingsToToggleForShare = new GameObject[0];
            // The backdrop list is two empty GameObjects.
            share.backList = new[] { new GameObject("Backdrop1"), new GameObject("Backdrop2") };

            // The export screen is given only its in-progress panel.
            Fill(export, "ExportingInProgressPanel");
        }
    }
}
