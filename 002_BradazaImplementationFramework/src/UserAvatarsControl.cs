/*
 * Builds list entries for the user's avatars, each with a thumbnail sprite, GUID and name, either
 * all at once or spread one per frame through a coroutine. It also downloads and opens a chosen
 * avatar for editing, making it the current item, telling the user-avatars panel and pointing the
 * camera at it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using BradazaImplementationFramework;
using Bradaza;

/// <summary>
/// One list entry: a sprite made from the avatar's thumbnail, which is null when there is no
/// thumbnail, plus its GUID and display name.
/// </summary>
[System.Serializable]
public class UserAvatarModel
{
    public Sprite Image;
    public string ID;
    public string Name;
}

public partial class UserAvatarsControl : MonoBehaviour
{
    [Interface(typeof(IUserAvatars))]
    public GameObject UserAvatars_Object;
    private IUserAvatars UserAvatars;

    void Start ()
    {
        if (UserAvatars_Object != null)
        {
            UserAvatars = UserAvatars_Object.GetComponent<IUserAvatars>();
        }
    }

    public void GetMyAvatarItemsAsync(System.Action<List<UserAvatarModel>> callback)
    {
        StartCoroutine(GetMyAvatarItemsCoroutine(callback));
    }

    /// <summary>
    /// Yields until the end of the frame after each avatar, so n avatars take n frames before
    /// callback runs. With no avatars, callback gets an empty list on the first run.
    /// </summary>
    IEnumerator GetMyAvatarItemsCoroutine(System.Action<List<UserAvatarModel>> callback)
    {
        List<UserAvatarModel> myItems = new List<UserAvatarModel>();
        var avatars = BradazaAppManager.GetUserAvatarGuids();
        foreach (var entry in avatars)
        {
            UserAvatarModel myitem = new UserAvatarModel();
            var thumbnail = BradazaAppManager.GetAvatarImage(entry);
            if (thumbnail != null)
            {
                // The sprite covers the whole texture with a centred pivot at 100 pixels per unit.
                // This equals Sprite.Create's default, which the synchronous version relies on.
                myitem.Image = Sprite.Create(thumbnail, new Rect(0, 0, thumbnail.width, thumbnail.height), new Vector2(.5f, .5f), 100);
            }

            myitem.ID = entry;
            myitem.Name = BradazaAppManager.GetAvatarName(entry);
            myItems.Add(myitem);
            yield return new WaitForEndOfFrame();
        }
        callback(myItems);
    }

    /// <summary>
    /// Same entries as the coroutine, built in one call. Missing thumbnails are also logged here.
    /// </summary>
    public List<UserAvatarModel> GetMyAvatarItems()
    {
        List<UserAvatarModel> myItems = new List<UserAvatarModel>();
        var avatars = BradazaAppManager.GetUserAvatarGuids();
        foreach (var entry in avatars)
        {
            UserAvatarModel myitem = new UserAvatarModel();
            var thumbnail = BradazaAppManager.GetAvatarImage(entry);
            if (thumbnail != null)
            {
                myitem.Image = Sprite.Create(thumbnail, new Rect(0, 0, thumbnail.width, thumbnail.height), new Vector2(.5f, .5f));
            }
            else
            {
                Debug.Log("Thumbnail is null for: " + entry);
            }

            myitem.ID = entry;
            myitem.Name = BradazaAppManager.GetAvatarName(entry);
            myItems.Add(myitem);
        }
        return myItems;
    }

    /// <summary>
    /// readyPercentage receives every download progress value. When the download reports
    /// completion, the avatar is built, made current, passed to the panel and targeted by the
    /// camera, then done runs. UserAvatars must have been resolved in Start.
    /// </summary>
    public void LoadUpAvatarSelected(string guid, System.Action<float> readyPercentage, System.Action done = null)
    {
        BradazaAppManager.DownloadAllAssetsForAvatar(guid, (args1, args2) =>
        {
            readyPercentage(args1);
            if (args2)
            {
                BradazaAppManager.EditAvatar(guid, (avatar) =>
                {
                    BradazaAppManager.SetCurrentAvatarItem(avatar);
                    UserAvatars.UserAvatarSelectedLoaded(avatar);

                    CameraManager.Instance.SetCameraTarget(avatar.transform);
                    done?.Invoke();
                });
            }
        });
    }
}
