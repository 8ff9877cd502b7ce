namespace Bradaza.Legacy
{
    using System;
    using Bradaza.Asset;
    using Bradaza.Core;
    using static Bradaza.Core.LLAPI;

    /// <summary>
    /// Holds the request for an app data load; Fetch starts the native task and FetchGetData reads
    /// its bytes back.
    /// </summary>
    class NetAppDataLoadRequestInterOpEventArgs : InterOpEventArgs
    {
        public Action<NetAppDataLoadRequestInterOpEventArgs> CallBack { get; set; }

        public byte[] AppData { get; set; }

        public void Fetch()
        {
            // The native call returns the task handle, and FetchGetData later uses it to query the
            // size and the data.
            TaskId = ( TaskType ) Net.bradaza_net_appdata_load();
            Status = OperationStatus.InProgress;
        }

        // In the event we don't need a callback to continue the operation, we can use
        // this alternative function to fetch the results
        public void FetchGetData()
        {
            var contentSize = 0;
            var status = Net.bradaza_net_appdata_size( ( uint ) TaskId,
                out contentSize );
            // A zero status means the task failed, so the size is ignored and AppData stays unset.
            Status = Convert.ToBoolean( status )
                ? OperationStatus.Completed
                : OperationStatus.Error;

            if ( Status == OperationStatus.Completed ) {
                var appData = new byte[contentSize];
                // The buffer is sized from the reported length. Any result other than 1 throws, so
                // the callback is never queued on that path.
                var result = Net.bradaza_net_appdata_data( ( uint )TaskId,  out IntPtr appDataPtr);
                if (result != 1) {
                    throw new Exception("Unable to get app data");
                }
                if (contentSize > 0) System.Runtime.InteropServices.Marshal.Copy(appDataPtr, appData, 0, contentSize);
                AppData = appData;
            }

            // If we have a callback, then queue this operation for processing
            if ( CallBack != null ) {
                // Task.Run runs the callback asynchronously on a pool thread, so the caller
                // returns before the callback finishes.
                System.Threading.Tasks.Task.Run(() => CallBack(this));
            }
        }
    }
}
