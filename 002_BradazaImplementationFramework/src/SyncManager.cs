/*
 * Starts an asset sync, one at a time, and shows its progress on a bar whose x scale follows the
 * job's progress. The lock guards the flag and job so two callers cannot start two syncs. When the
 * job finishes, the state resets and the bar hides.
 */
using UnityEngine;
using Bradaza;

public partial class SyncManager : MonoBehaviour
{
    public GameObject ProgressContainer;
    public RectTransform ProgressCurrentBar;

    protected bool _isSyncing;
    protected Job _currentSync;
    protected object _lock = new object();

    public void BeginSync(bool installMissing)
    {
        BeginSyncReal(installMissing);
    }

    public Job BeginSyncReal(bool installMissing = false)
    {
        lock (_lock)
        {
            // A repeated call returns the running job before any handlers are attached, so
            // handlers are never added twice. Only the first call's installMissing value counts.
            if (_isSyncing) return _currentSync; //still syncing
            ProgressContainer.SetActive(true);
            _isSyncing = true;
            _currentSync = Catalog.SyncAssets(installMissing);
        }

        _currentSync.mainThread = true;
        _currentSync.OnJobFinally += (job) => {
            Debug.Log("Sync complete");
            lock (_lock)
            {
                _isSyncing = false;
                _currentSync = null;
                ProgressContainer.SetActive(false);
            }
        };

        // Progress maps straight to width: 0.25 scales the bar to a quarter of its unit x scale.
        _currentSync.OnJobProgress += (job) =>
        {
            Debug.Log("Sync progress: " + (_currentSync.progress * 100) + "% " + _currentSync.stepsCurrent + "/" + _currentSync.stepsTotal);
            Vector3 scale = ProgressCurrentBar.localScale;
            scale.x = _currentSync.progress;
            ProgressCurrentBar.localScale = scale;
        };

        return _currentSync;
    }
}
