using UnityEngine;

/// <summary>
/// The user-avatar screen (IUserAvatars) is this control's own panel. Once an avatar picked from
/// it is loaded, the panel closes and LoadedAvatar holds the avatar.
/// </summary>
public partial class UserAvatarsControl : IUserAvatars
{
    public UNOui_Panel UserAvatarsPanel;

    public GameObject LoadedAvatar { get; private set; }

    public void ShowPanel()
    {
        if (UserAvatarsPanel != null)
        {
            UserAvatarsPanel.PanelOn();
        }
    }

    public void UnShowPanel()
    {
        if (UserAvatarsPanel != null)
        {
            UserAvatarsPanel.PanelOff();
        }
    }

    public void UserAvatarSelectedLoaded(GameObject avatar)
    {
        LoadedAvatar = avatar;
        UnShowPanel();
    }
}
