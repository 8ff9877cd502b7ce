/*
 * Builds lists of avatar entries (guid, name and an optional thumbnail sprite) from the app
 * manager's avatar guids, either all at once or spread over frames by a coroutine, and loads a
 * chosen avatar. Start looks up the IAppAvatars component on the assigned object, and
 * LoadUpAvatarSelected needs that lookup to have succeeded, because it notifies that component
 * once loading finishes. The loaded avatar then becomes the current item, and the camera is
 * pointed at it.
 */
using BradazaImplementationFramework;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class AppAvatarsControl : MonoBehaviour
{
    [Interface(typeof(IAppAvatars))]
    public GameObject AppAvatars_Object;
    /// <summary>
    /// Set in Start from AppAvatars_Object; stays null when no object is assigned.
    /// </summary>
    IAppAvatars AppAvatars;

    void Start()
    {
        if (AppAvatars_Object != null)
        {
            AppAvatars = AppAvatars_Object.GetComponent<IAppAvatars>();
        }
    }

    public void GetAppAvatarItemsAsync(Action<List<AppAvatarModel>> callback)
    {
        StartCoroutine(AppAvatarItemCoroutine(callback));
    }

    /// <summary>
    /// Builds the same list as GetAppAvatarItems but waits for the end of the frame after each
    /// avatar, so N avatars take about N frames. The callback runs once with the full list, and
    /// with an empty list straight away if there are no guids.
    /// </summary>
    IEnumerator AppAvatarItemCoroutine(System.Action<List<AppAvatarModel>> callback)
    {
        List<AppAvatarModel> myItems = new List<AppAvatarModel>();
        List<string> avatars = BradazaAppManager.GetAppAvatarGuids();
        foreach (var item in avatars)
        {
            AppAvatarModel myitem = new AppAvatarModel();

            Texture2D thumbnail = BradazaAppManager.GetAvatarImage(item);

            if (thumbnail != null)
            {
                // Covers the whole texture with a centered pivot at 100 pixels per unit, so a
                // 200x100 thumbnail gives a 2x1 unit sprite. Entries without a thumbnail keep a
                // null Image.
                myitem.Image = Sprite.Create(thumbnail, new Rect(0.0f, 0.0f, thumbnail.width, thumbnail.height), new Vector2(0.5f, 0.5f), 100.0f);
            }

            myitem.ID = item;
            myitem.Name = BradazaAppManager.GetAvatarName(item);
            myItems.Add(myitem);
            yield return new WaitForEndOfFrame();
        }
        callback(myItems);
    }

    public List<AppAvatarModel> GetAppAvatarItems()
    {
        List<AppAvatarModel> myItems = new List<AppAvatarModel>();
        List<string> avatars = BradazaAppManager.GetAppAvatarGuids();
        foreach (var item in avatars)
        {
            AppAvatarModel myitem = new AppAvatarModel();

            Texture2D thumbnail = BradazaAppManager.GetAvatarImage(item);

            if (thumbnail != null)
            {
                myitem.Image = Sprite.Create(thumbnail, new Rect(0.0f, 0.0f, thumbnail.width, thumbnail.height), new Vector2(0.5f, 0.5f), 100.0f);
            }
            
            myitem.ID = item;
            myitem.Name = BradazaAppManager.GetAvatarName(item);
            myItems.Add(myitem);
        }
        return myItems;
    }

    public void LoadUpAvatarSelected(string guid, System.Action<float> readyPercentage)
    {
        // The callback gets a progress value and a completion flag. Progress is passed on at every
        // call, and editing starts only once the flag is true.
        BradazaAppManager.DownloadAllAssetsForAvatar(guid, (args1, args2) =>
        {
            readyPercentage(args1);
            if (args2)
            {
                BradazaAppManager.EditAvatar(guid, (avatar) =>
                {
                    BradazaAppManager.SetCurrentAvatarItem(avatar);
                    AppAvatars.AppAvatarSelectedLoaded(avatar);
                    VRSingleton<CameraManager>.Instance.SetCameraTarget(avatar.transform);
                });
            }
        });
    }
}
[Serializable]
public class AppAvatarModel
{
    public Sprite Image;
    public string ID;
    public string Name;
}
