using UnityEngine;

/// <summary>
/// A panel is an UNOui_Animate under the name the views and managers use: PanelOn and PanelOff
/// (also sent as messages by UNOui_ManagerOld) run its show and hide tweens, and on and ignorePanel
/// are the animation's own flags.
/// </summary>
public class UNOui_Panel : UNOui_Animate
{
    public void PanelOn()
    {
        On();
    }

    public void PanelOff()
    {
        Off();
    }
}
