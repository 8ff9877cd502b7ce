using UnityEngine;

/// <summary>
/// Art-testing tab of the settings panel. SettingsSide turns the tab's object on and off and calls
/// Setup when the panel opens and Close when it closes; nothing in the project gives the tab
/// content of its own, so both leave the tab as the scene built it.
/// </summary>
public class ArtTestingSettings : MonoBehaviour
{
    public void Setup()
    {
    }

    public void Close()
    {
    }
}
