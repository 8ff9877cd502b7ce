using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BradazaImplementationFramework;

/// <summary>
/// The desktop "new avatar" picker over the app's base avatars (BradazaAppManager.GetAppAvatarGuids):
/// scrolling moves between them and the one scrolled to is SelectedAvatarId, which the desktop
/// controller downloads and opens (NewAvatar_NewAvatarSelected). This picker loads no avatar objects,
/// so OnAvatarSelected (the desktop controller's hand-over of a picked scene object) is not raised.
/// </summary>
public static class DesktopNewAvatarControl
{
    public static GameObject NewAvatarParent;
    public static string SelectedAvatarId { get; private set; }

    public delegate void AvatarSelected(GameObject avatar);
#pragma warning disable CS0067 // never raised: see the class summary
    public static event AvatarSelected OnAvatarSelected;
#pragma warning restore CS0067

    static readonly List<string> avatarIds = new List<string>();
    static float scroll;

    public static void SetUpBaseAvatarsInScene()
    {
        avatarIds.Clear();
        avatarIds.AddRange(BradazaAppManager.GetAppAvatarGuids());
        scroll = 0;
        SelectedAvatarId = avatarIds.FirstOrDefault();
        // Set up at once (no avatar objects to load): the click blocker that My Avatars' New Avatar button raised comes down.
        BradazaImplementationDesktopUIControl.uiControl.ToggleNoClickPanel(false);
    }

    /// <summary>Drops the list; destroyObjects also destroys the avatar objects under NewAvatarParent.</summary>
    public static void DestroyAllAvatars(bool destroyObjects)
    {
        avatarIds.Clear();
        if (destroyObjects) DestroyCreatedObjects();
    }

    public static void DestroyCreatedObjects()
    {
        if (NewAvatarParent == null) return;
        foreach (Transform child in NewAvatarParent.transform)
            UnityEngine.Object.Destroy(child.gameObject);
    }

    public static void OnScrollBegin() { }

    public static void OnScrolling() { }

    /// <summary>position: 0 (first avatar) to 1 (last).</summary>
    public static void OnScrollMoved(float position)
    {
        scroll = position;
    }

    public static void OnScollEnd()
    {
        if (avatarIds.Count == 0) return;
        SelectedAvatarId = avatarIds[Mathf.Clamp(Mathf.RoundToInt(scroll * (avatarIds.Count - 1)), 0, avatarIds.Count - 1)];
    }
}

/// <summary>
/// The mobile "new avatar" picker: a scroll list of the app's base avatars as picture buttons
/// (AppAvatarsControl.GetAppAvatarItems) under ScrollContent; the one picked or scrolled to is
/// SelectedAvatarId. Without pictures (useImages false) the picked avatar is loaded into the scene
/// as SelectAvatarGameObject.
/// </summary>
public static class AppBaseFiguresControl
{
    public static Transform ScrollContent;
    public static bool useImages = true;
    public static string SelectedAvatarId { get; private set; }
    public static GameObject SelectAvatarGameObject { get; private set; }

    static readonly List<AppAvatarModel> shown = new List<AppAvatarModel>();
    static readonly List<GameObject> buttons = new List<GameObject>();
    static float scroll;

    /// <summary>filter: "All", "Male" or "Female" (the avatar's gender).</summary>
    public static void PopulateScrollViewWithBaseAvatars(string filter)
    {
        DestroyAllAvatars(true);
        var control = UnityEngine.Object.FindObjectOfType<AppAvatarsControl>();
        if (control == null) return;
        var apps = BradazaAppManager.GetAppAvatars();
        foreach (var model in control.GetAppAvatarItems())
        {
            if (filter != "All" && apps.ContainsKey(model.ID) && BradazaAppManager.GetGenderOfAvatarInfo(apps[model.ID]) != filter)
                continue;
            shown.Add(model);
            if (ScrollContent == null) continue;
            var go = new GameObject(model.ID, typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(ScrollContent, false);
            go.GetComponent<Image>().sprite = model.Image;
            string id = model.ID;
            go.GetComponent<Button>().onClick.AddListener(() => Select(id));
            buttons.Add(go);
        }
        if (shown.Count > 0) Select(shown[0].ID);
    }

    static void Select(string id)
    {
        SelectedAvatarId = id;
        if (useImages) return;
        var old = SelectAvatarGameObject;
        BradazaAppManager.DownloadAllAssetsForAvatar(id, (progress, done) =>
        {
            if (done)
                BradazaAppManager.EditAvatar(id, avatar =>
                {
                    if (old != null) UnityEngine.Object.Destroy(old);
                    SelectAvatarGameObject = avatar;
                });
        });
    }

    /// <summary>destroyAvatar false keeps the loaded avatar (it becomes the edited one).</summary>
    public static void DestroyAllAvatars(bool destroyAvatar)
    {
        foreach (var b in buttons)
            if (b != null) UnityEngine.Object.Destroy(b);
        buttons.Clear();
        shown.Clear();
        if (destroyAvatar && SelectAvatarGameObject != null)
        {
            UnityEngine.Object.Destroy(SelectAvatarGameObject);
            SelectAvatarGameObject = null;
        }
    }

    public static void OnScrollBegin() { }

    public static void OnScrolling() { }

    public static void OnScrollMoved(float position)
    {
        scroll = position;
    }

    /// <summary>The avatar the list stopped at becomes the selected one.</summary>
    public static void OnScollEnd()
    {
        if (shown.Count == 0) return;
        Select(shown[Mathf.Clamp(Mathf.RoundToInt(scroll * (shown.Count - 1)), 0, shown.Count - 1)].ID);
    }
}

/// <summary>The desktop zoom buttons and their percentage label (the orbit camera's distance).</summary>
public static class DesktopViewControl
{
    public static Text zoomText;

    public static void ZoomInClicked()
    {
        BradazaImplementationDesktopUIControl.SetZoomAmount(false);
    }

    public static void ZoomOutClicked()
    {
        BradazaImplementationDesktopUIControl.SetZoomAmount(true);
    }

    public static void UpdateZoomWithSomeAmount(int percentage)
    {
        if (zoomText != null) zoomText.text = percentage + "%";
    }
}

/// <summary>
/// The desktop content-install progress: kept in Progress and passed to the scene's content-install
/// view (IContentInstall), if there is one.
/// </summary>
public static class DownloadContentControl
{
    public static float Progress { get; private set; }

    public static void SetProgress(float progress)
    {
        Progress = Mathf.Clamp01(progress);
        var view = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().OfType<IContentInstall>().FirstOrDefault();
        if (view != null) view.ContentInstallProgress(Progress);
    }
}

/// <summary>The desktop edit view's part of the share screen.</summary>
public static class DesktopEditAvatarView
{
    /// <summary>Gives the camera back to the edit screen after sharing: DesktopShareView.ShowPanel reset the
    /// camera and switched its controller off.</summary>
    public static void ResetCameraScalingFromBeforeSharing()
    {
        var cameraManager = VRSingleton<CameraManager>.Instance;
        if (cameraManager == null) return;
        cameraManager.SetControllerActive(true);
        cameraManager.SetCameraEnabled(true);
        cameraManager.ResetCamera(false);
    }
}
