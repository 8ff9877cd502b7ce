using UnityEngine;

/// <summary>
/// The app-avatar (template) screen (IAppAvatars) is this control's own panel. Once an avatar
/// picked from it is loaded, the panel closes and LoadedAvatar holds the avatar.
/// </summary>
public partial class AppAvatarsControl : IAppAvatars
{
    public UNOui_Panel AppAvatarsPanel;

    public GameObject LoadedAvatar { get; private set; }

    public void ShowPanel()
    {
        if (AppAvatarsPanel != null)
        {
            AppAvatarsPanel.PanelOn();
        }
    }

    public void UnShowPanel()
    {
        if (AppAvatarsPanel != null)
        {
            AppAvatarsPanel.PanelOff();
        }
    }

    public void AppAvatarSelectedLoaded(GameObject avatar)
    {
        LoadedAvatar = avatar;
        UnShowPanel();
    }
}
