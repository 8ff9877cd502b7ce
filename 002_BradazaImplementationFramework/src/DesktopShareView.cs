using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using BradazaImplementationFramework;
using Bradaza.Asset;
#if MORPH_EXPERIENCES
using MorphExperiences;
#endif

public class DesktopShareView : ViewBase, IShare
{
    public UNOui_Panel SharePanel;
    public UNOui_Panel RPOPanel;
    public Text GunterShareName;
    public GameObject AvatarHolderSpinner;
    public UnityEngine.PostProcessing.PostProcessingBehaviour ReadyRoomCamera;
    public Camera ThreeDCamera;
    private Vector3 originalCameraOffset = Vector3.zero;
    private float originalFOV;
    public GameObject SparklyThingsAtFeet;
    public GameObject FloorLines;
    public Photoshoot photoShootObjectMale;
    public Photoshoot photoShootObjectFemale;
    public Button ExitShareButton;
    public Button ShareIt;
    public Button ChangeBackground;
    public Button ChangePose;
    public UNO_CameraOrbit camerOrbit;
    public GameObject[] ThingsToToggleForShare;
    public GameObject[] backList;
    private bool motionBlurWasOn = false;
    private int currentBackgtroundIndex = 0;
    public GameObject NoClickPanel;
    public UNOui_Animate LoadingPanel;
    public GameObject Sound;
    public Button BrowserExitButton;
    public GameObject NoClickBrowserBackground;
    public InputField AvatarName;
    public GameObject bgDomeObject;

    // Use this for initialization: the buttons' and the share capture's handlers.
    protected virtual void Start ()
    {
        ExitShareButton.onClick.AddListener(ExitShareButtonClicked);
        ShareIt.onClick.AddListener(ShareItClicked);
        ChangeBackground.onClick.AddListener(ChangeBackgroundClicked);
        ChangePose.onClick.AddListener(ChangePoseClicked);
        if (AvatarName != null) AvatarName.onEndEdit.AddListener(AvatarNameEndEdit);
        ShareControl.OnShareStatusChanged += ShareControl_OnShareStatusChanged;
	}

    protected virtual void OnDestroy()
    {
        ShareControl.OnShareStatusChanged -= ShareControl_OnShareStatusChanged;
    }

    void AvatarNameEndEdit(string name)
    {
        if (name != BradazaAppManager.GetCurretnAvatarItemName())
        {
            BradazaAppManager.SetCurrentAvatarName(name);
        }
    }

    void BrowserExitClicked()
    {
    }

    void ShareControl_OnShareReady(string url)
    {
    }

    protected virtual void ShareControl_OnShareStatusChanged(ShareControl.ShareStatus status)
    {
        switch (status)
        {
            case ShareControl.ShareStatus.Capturing:
                NoClickPanel.SetActive(true);
                LoadingPanel.On();
                break;
            case ShareControl.ShareStatus.Done:
                NoClickPanel.SetActive(false);
                LoadingPanel.Off();
                SharePanel.PanelOn();
                break;
        }
    }

    protected virtual void ShareItClicked()
    {
        SharePanel.PanelOff();

        ShareControl.ShareIt(ThreeDCamera);
    }

    protected virtual void ChangeBackgroundClicked()
    {
        GoNextBackground();
    }

    protected virtual void ChangePoseClicked()
    {
        var trans = AvatarHolderSpinner.transform.GetChild(0);

        trans.localEulerAngles = Vector3.zero;
        trans.localPosition = Vector3.zero;

        if (BradazaAppManager.IsMale())
        {
            photoShootObjectMale.Next();
        }
        else
        {
            photoShootObjectFemale.Next();
        }
    }

    protected virtual void ExitShareButtonClicked()
    {
        if (StateControl.CurrentAppState == AppStateControl.AppState.Share)
        {
            Debug.Log("Exit Share button clicked");

            NoClickPanel.SetActive(true);

            ToggleSetupForShare(false);

            WaitControl.WaitAFrame(() =>
            {
                DesktopEditAvatarView.ResetCameraScalingFromBeforeSharing();

                StateControl.CurrentAppState = AppStateControl.AppState.EditAvatar;
            });
        }
    }

    public virtual void ShowPanel()
    {
        ToggleSetupForShare(true);
        SharePanel.PanelOn();
        NoClickPanel.SetActive(false);

        if (bgDomeObject != null)
            bgDomeObject.SetActive(false);

        VRSingleton<CameraManager>.Instance.ResetCamera(true);
        VRSingleton<CameraManager>.Instance.SetControllerActive(false);
        VRSingleton<CameraManager>.Instance.SetCameraEnabled(false);

        if (NoClickBrowserBackground != null)
            NoClickBrowserBackground.gameObject.SetActive(false);

        if (Sound != null)
            Sound.gameObject.SetActive(false);

        if (ThreeDCamera != null)
        {
            originalCameraOffset = ThreeDCamera.transform.localPosition;
            ThreeDCamera.transform.localPosition = Vector3.zero;

            originalFOV = ThreeDCamera.GetComponent<Camera>().fieldOfView;
            ThreeDCamera.GetComponent<Camera>().fieldOfView = 15;
        }

        if (AvatarName != null)
            AvatarName.gameObject.SetActive(true);
    }

	protected virtual void ToggleSetupForShare(bool on)
	{
        ExitShareButton.gameObject.SetActive(on);

        AvatarHolderSpinner.transform.localPosition = Vector3.zero;
        AvatarHolderSpinner.transform.localEulerAngles = new Vector3(0, 180, 0);
        AvatarHolderSpinner.transform.GetChild(0).localEulerAngles = new Vector3(0, 0, 0);
        AvatarHolderSpinner.transform.GetChild(0).localPosition = new Vector3(0, 0, 0);

        if (on)
        {
            if(AvatarName == null)
                GunterShareName.text = BradazaAppManager.GetCurretnAvatarItemName();
            else
                AvatarName.text = BradazaAppManager.GetCurretnAvatarItemName();

            if (BradazaAppManager.IsMale())
            {
                photoShootObjectMale.photoId = 0;
                photoShootObjectMale.on = true;
                photoShootObjectMale.camTarget = VRSingleton<CameraManager>.Instance.GetBoneTransform(HumanBodyBones.Chest);
                photoShootObjectMale.Next();

                photoShootObjectMale.cam.fieldOfView = 15;
            }
            else
            {
                photoShootObjectFemale.photoId = 0;
                photoShootObjectFemale.on = true;
                photoShootObjectFemale.camTarget = VRSingleton<CameraManager>.Instance.GetBoneTransform(HumanBodyBones.Chest);
                photoShootObjectFemale.Next();

                photoShootObjectFemale.cam.fieldOfView = 15;
            }

            GoNextBackground();

            if (BradazaAppManager.IsMale())
            {
                photoShootObjectMale.animatorController = BradazaAppManager.GetCurrentAvatarItemGameObject().GetComponent<Animator>();
            }
            else
            {
                photoShootObjectFemale.animatorController = BradazaAppManager.GetCurrentAvatarItemGameObject().GetComponent<Animator>();
            }

            BradazaRandomEyesControl.Stop();
        }
        else
        {
            ResetBackground();

            string photoGuid = string.Empty;

            if (BradazaAppManager.IsMale())
            {
                AnimationPoseControl.ResetAnimationPoseUsed(AnimationPoseControl.Gender.Male);
                photoGuid = photoShootObjectMale.photoshoot[photoShootObjectMale.photoId].expressionGuid;
            }
            else
            {
                AnimationPoseControl.ResetAnimationPoseUsed(AnimationPoseControl.Gender.Female);
                photoGuid = photoShootObjectFemale.photoshoot[photoShootObjectFemale.photoId].expressionGuid;

            }

            if (photoGuid != string.Empty)
            {
                AvatarItem curAvatarItem = BradazaAppManager.GetCurrentAvatarItemGameObject().GetComponent<AvatarItem>();

                SkinnedMeshRenderer met = (curAvatarItem.BodyManager.BaseFigure.Meshes.Values.First()).GetComponent<SkinnedMeshRenderer>();

                int x = met.sharedMesh.GetBlendShapeIndex(photoGuid);

                met.SetBlendShapeWeight(x, 0.0f);
            }

            photoShootObjectMale.on = false;
            photoShootObjectFemale.on = false;
            photoShootObjectMale.camTarget = null;
            photoShootObjectFemale.camTarget = null;
            photoShootObjectMale.cam.fieldOfView = 40;
            photoShootObjectFemale.cam.fieldOfView = 40;

            Camera.main.transform.localEulerAngles = Vector3.zero;

            photoShootObjectMale.animatorController = null;
            photoShootObjectFemale.animatorController = null;

            BradazaRandomEyesControl.Restart();
        }

        foreach (var toggleMe in ThingsToToggleForShare)
        {
            toggleMe.SetActive(!toggleMe.activeSelf);
        }

        if (ReadyRoomCamera != null)
            ReadyRoomCamera.enabled = !on;

        SparklyThingsAtFeet.SetActive(!on);
        FloorLines.SetActive(!on);

        ThreeDCamera.GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().profile.chromaticAberration.enabled = !on;
    }

    public void GoNextBackground()
    {
        foreach (var bg in backList)
            bg.SetActive(false);

        currentBackgtroundIndex++;
        if (currentBackgtroundIndex > backList.Count() - 1)
        {
            currentBackgtroundIndex = 0;
        }

        backList[currentBackgtroundIndex].gameObject.SetActive(true);
    }

    public void ResetBackground()
    {
        foreach (var bg in backList)
            bg.SetActive(false);

        currentBackgtroundIndex = 0;
    }

    public virtual void UnShowPanel()
    {
        NoClickPanel.SetActive(false);

        VRSingleton<CameraManager>.Instance.SetCameraEnabled(true);

        if (Sound != null)
            Sound.gameObject.SetActive(true);

        if (ThreeDCamera != null)
        {
            ThreeDCamera.transform.localPosition = originalCameraOffset;
            ThreeDCamera.GetComponent<Camera>().fieldOfView = originalFOV;
        }

        if (AvatarName != null)
            AvatarName.gameObject.SetActive(false);

        if (bgDomeObject != null)
            bgDomeObject.SetActive(true);

        SharePanel.PanelOff();
    }

    // Update is called once per frame
    protected virtual void Update ()
    {
	}
}
