using System;
using System.IO;
using UnityEngine;
using Bradaza.Asset;
using BradazaImplementationFramework;

/// <summary>
/// The share capture: renders a camera (Camera.main by default) into a picture the size of the screen
/// and writes it as PNG to persistentDataPath/share-&lt;date&gt;.png (LastSharePath). The status goes
/// Capturing, Processing, Done; there is no upload in this program, so Uploading is never reported.
/// </summary>
public static class ShareControl
{
    public enum ShareStatus
    {
        NotStarted,
        Capturing,
        Processing,
        Uploading,
        Done
    }

    public delegate void ShareStatusChanged(ShareStatus status);
    public static event ShareStatusChanged OnShareStatusChanged;

    public static ShareStatus Status { get; private set; }
    public static string LastSharePath { get; private set; }

    public static void ShareIt()
    {
        ShareIt(Camera.main);
    }

    public static void ShareIt(Camera camera)
    {
        SetStatus(ShareStatus.Capturing);
        int width = Screen.width, height = Screen.height;
        var renderTexture = new RenderTexture(width, height, 24);
        var previousTarget = camera.targetTexture;
        var previousActive = RenderTexture.active;
        camera.targetTexture = renderTexture;
        camera.Render();
        RenderTexture.active = renderTexture;
        var picture = new Texture2D(width, height, TextureFormat.RGB24, false);
        picture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        picture.Apply();
        camera.targetTexture = previousTarget;
        RenderTexture.active = previousActive;
        UnityEngine.Object.Destroy(renderTexture);

        SetStatus(ShareStatus.Processing);
        LastSharePath = Path.Combine(Application.persistentDataPath, "share-" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png");
        File.WriteAllBytes(LastSharePath, picture.EncodeToPNG());
        UnityEngine.Object.Destroy(picture);
        SetStatus(ShareStatus.Done);
    }

    static void SetStatus(ShareStatus status)
    {
        Status = status;
        if (OnShareStatusChanged != null) OnShareStatusChanged(status);
    }
}

/// <summary>
/// The share screen's photo poses: while on, cam looks at camTarget; Next moves to the next entry of
/// photoshoot (wrapping), puts its pose controller on animatorController and its facial expression
/// (a blend shape of the base figure's first mesh, named by expressionGuid) at full weight, after
/// setting the previous entry's expression back to 0.
/// </summary>
public class Photoshoot : MonoBehaviour
{
    [Serializable]
    public class PhotoshootItem
    {
        public RuntimeAnimatorController pose;
        public string expressionGuid = string.Empty;
        public float expressionWeight = 100f;
    }

    public PhotoshootItem[] photoshoot = new PhotoshootItem[0];
    public Camera cam;
    public Transform camTarget;
    public Animator animatorController;
    public int photoId;

    bool _on;
    int shownId = -1;

    public bool on
    {
        get { return _on; }
        set
        {
            _on = value;
            // A new session starts at the photoId the caller sets: its entry is shown by the next Next.
            shownId = -1;
        }
    }

    public void Next()
    {
        if (photoshoot.Length == 0)
        {
            return;
        }
        if (shownId >= 0)
        {
            SetExpression(photoshoot[shownId], 0f);
            photoId = (shownId + 1) % photoshoot.Length;
        }
        var item = photoshoot[photoId];
        if (animatorController != null && item.pose != null)
        {
            animatorController.runtimeAnimatorController = item.pose;
        }
        SetExpression(item, item.expressionWeight);
        shownId = photoId;
    }

    static void SetExpression(PhotoshootItem item, float weight)
    {
        var avatar = BradazaAppManager.GetCurrentAvatarItem();
        if (string.IsNullOrEmpty(item.expressionGuid) || avatar == null)
        {
            return;
        }
        var renderer = avatar.BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem>(0).GetComponent<SkinnedMeshRenderer>();
        int index = renderer != null && renderer.sharedMesh != null ? renderer.sharedMesh.GetBlendShapeIndex(item.expressionGuid) : -1;
        if (index >= 0)
        {
            renderer.SetBlendShapeWeight(index, weight);
        }
    }

    void LateUpdate()
    {
        if (on && cam != null && camTarget != null)
        {
            cam.transform.LookAt(camTarget);
        }
    }
}

/// <summary>
/// The desktop share screen's background and foreground buttons. Backgrounds are
/// ShareBackgroundControl's list ("ReadyRoom_View" = the room itself, no backdrop); foregrounds are the
/// scene's overlay objects in Foregrounds, one shown at a time (none after the last).
/// </summary>
public static class BackgroundForegroundCTRL
{
    public static GameObject[] Foregrounds = new GameObject[0];
    static int foreground = -1;

    public static void GoNextBackground()
    {
        ShareBackgroundControl.GoNextBackground();
        ShowBackground(ShareBackgroundControl.GetCurrentBackground());
    }

    public static void GoNextForeground()
    {
        foreground = foreground + 1 < Foregrounds.Length ? foreground + 1 : -1;
        for (int i = 0; i < Foregrounds.Length; i++)
        {
            if (Foregrounds[i] != null) Foregrounds[i].SetActive(i == foreground);
        }
    }

    public static void ResetBackground()
    {
        ShareBackgroundControl.ResetCurrentBackground();
        ShowBackground(ShareBackgroundControl.GetCurrentBackground());
        foreground = Foregrounds.Length;
        GoNextForeground();
    }

    static void ShowBackground(string name)
    {
        bool backdrop = name != "ReadyRoom_View";
        if (ShareBackgroundControl.ShareBackground1 == null || ShareBackgroundControl.ShareBackground2 == null)
        {
            return;
        }
        if (backdrop)
        {
            ShareBackgroundControl.ShareBackground1.material.mainTexture = ShareBackgroundControl.GetBackgroundFromName(name);
        }
        ShareBackgroundControl.ToggleShareBackground(backdrop);
    }
}
