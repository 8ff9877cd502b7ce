using System;
using System.Collections.Generic;
using System.Diagnostics;

using Bradaza.Asset;
using Microsoft.Win32.SafeHandles;

namespace Bradaza.Core
{
    /// <summary>
    /// Uninstall request for assets in the native store; the result is read back later by polling
    /// with the task id.
    /// </summary>
    internal class AssetUninstallInterOpEventArgs : InterOpEventArgs
    {
	    public Action<AssetUninstallInterOpEventArgs> CallBack { get; set; }

	    public List<string> RequestedGuids = new List<string>();

	    public AssetUninstallInterOpEventArgs()
	    {
		    OpType = OperationType.AssetUninstall;
	    }

	    public void Uninstall()
	    {
		    // Only the first guid is sent, so an empty list throws here and any further guids are
		    // ignored.
		    TaskId = (LLAPI.TaskType) Wrapper.bradaza_asset_uninstall(RequestedGuids[0], true);
	    }

	    public void UninstallStatus()
	    {
		    var uuStatus = Wrapper.bradaza_asset_uninstall_status((uint) TaskId);
		    UnityEngine.Debug.Log("Got uninstal response, status is: " + uuStatus);
		    if (CallBack != null)
		    {
			    // The native status is 1 when the asset was removed.
			    if (Status == OperationStatus.Error || uuStatus != 1)
			    {
				    Status = OperationStatus.Error;
				    UnityEngine.Debug.LogError("Got error when uninstall assets");

			    }
			    else
			    {
				    Status = OperationStatus.Completed;
			    }

			    // Task.Run runs the callback on a thread-pool thread, so the callback must not
			    // touch Unity objects directly.
			    System.Threading.Tasks.Task.Run(() => CallBack(this));
		    }
	    }
    }
}
