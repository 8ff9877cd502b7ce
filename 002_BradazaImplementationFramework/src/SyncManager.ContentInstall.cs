using UnityEngine;

/// <summary>
/// The content install screen of the app's flow (IContentInstall) is the sync progress bar: the
/// container is shown for the install and the bar's x scale follows the install's progress.
/// </summary>
public partial class SyncManager : IContentInstall
{
    public void ShowPanel()
    {
        ProgressContainer.SetActive(true);
    }

    public void UnShowPanel()
    {
        ProgressContainer.SetActive(false);
    }

    public void ContentInstallProgress(float progress)
    {
        Vector3 scale = ProgressCurrentBar.localScale;
        scale.x = Mathf.Clamp01(progress);
        ProgressCurrentBar.localScale = scale;
    }
}
