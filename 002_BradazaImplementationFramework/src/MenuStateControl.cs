/*
 * Holds the menu's scene references and places a small preview avatar. The IMenu interface is
 * resolved from Menu_Object in Start, and LoadTinyAvatar downloads an avatar, makes it the current
 * avatar item and parents it under oasisButtonTrans using the inspector's preview position and
 * scale.
 */
using System;
using BradazaImplementationFramework;
using Bradaza;
using UnityEngine;
using UnityEngine.Networking;
using Bradaza.Asset;

public class MenuStateControl : MonoBehaviour, IMenu {

    [Interface(typeof(IMenu))]
    public GameObject Menu_Object;
    private IMenu Menu;

    public bool facePlayerAtStart;
    public float menuDistance = 1f;
    public AppStateControl appStateControl;
    public Transform worldParent;
    public Transform playerHead;

    public GameObject groundLineGrid;
    public Transform oasisButtonTrans;

    public Vector3 previewAvatarScale;
    public Vector3 previewAvatarPosition;
    void Start ()
    {
        if (Menu_Object != null)
        {
            Menu = Menu_Object.GetComponent<IMenu>();
        }

        // When the menu starts facing the player, the ground grid is hidden.
        if(facePlayerAtStart)
        {
            groundLineGrid.SetActive(false);
        }
    }

    /// <summary>
    /// Download progress is reported scaled by 0.95 with false, so a finished download shows 0.95
    /// until the avatar is built. Once it is built and placed, rotated 180 degrees about Y, ready
    /// gets the unscaled value with true.
    /// </summary>
    public void LoadTinyAvatar(string guid, System.Action<float, bool> ready)
    {
        BradazaAppManager.DownloadAllAssetsForAvatar(guid, (args1, args2) =>
        {
            ready(args1 * 0.95f, false);
            if (args2)
            {
                BradazaAppManager.EditAvatar(guid, (avatar) =>
            {
                BradazaAppManager.SetCurrentAvatarItem(avatar);
                avatar.transform.parent = oasisButtonTrans;
                avatar.transform.localEulerAngles = new Vector3(0, 180, 0);
                avatar.transform.localPosition = previewAvatarPosition;
                avatar.transform.localScale = previewAvatarScale;
           
                ready(args1, true);
            }
                );
            }        
        });
    }

    void Update ()
    {
        if (appStateControl.CurrentAppState == AppStateControl.AppState.ContentInstall)
        {
        }
    }
}
