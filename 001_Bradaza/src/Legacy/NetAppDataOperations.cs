/*
 * Wraps network app-data load and save requests as operation events and queues them with high
 * priority on the shared `InterOpQueueManager`, optionally under a parent job. For saves, `Fetch`
 * starts a native save call and keeps its task id. `FetchGetData` then polls that id and hands the
 * event to the caller's callback.
 */
using Bradaza.Core;
using WelsaDex.Primitives;

using UnityEngine;
using UnityEditor;

using System;

namespace Bradaza.Legacy
{
    class NetAppDataOperations
    {
        /// <summary>
        /// A `parentJobId` of -1 is the default used when no parent job is given.
        /// </summary>
        public void LoadAppData(Action<NetAppDataLoadRequestInterOpEventArgs> callback, int parentJobId = -1)
        {
            var _eventArgs = new NetAppDataLoadRequestInterOpEventArgs();
            _eventArgs.SenderId = this;
            _eventArgs.OpType = OperationType.NetAppDataLoadRequest;
            _eventArgs.Status = OperationStatus.NotStarted;
            _eventArgs.Priority = OperationPriority.High;
            _eventArgs.CallBack = callback;
            Utils.SingletonSimple<InterOpQueueManager>.Instance.RequestTask(_eventArgs, parentJobId);
        }

        /// <summary>
        /// The byte array is stored on the event as given; `Fetch` later passes it and its length
        /// to the native save call.
        /// </summary>
        public void SaveAppData(byte[] data, Action<NetAppDataSaveRequestInterOpEventArgs> callback, int parentJobId = -1)
        {
            var _eventArgs = new NetAppDataSaveRequestInterOpEventArgs(data);
            _eventArgs.SenderId = this;
            _eventArgs.OpType = OperationType.NetAppDataSaveRequest;
            _eventArgs.Status = OperationStatus.NotStarted;
            _eventArgs.Priority = OperationPriority.High;
            _eventArgs.CallBack = callback;
            Utils.SingletonSimple<InterOpQueueManager>.Instance.RequestTask(_eventArgs, parentJobId);
        }
    }

    /// <summary>
    /// Carries the payload and typed callback for a save, with the task id and status it inherits
    /// from `InterOpEventArgs`.
    /// </summary>
    class NetAppDataSaveRequestInterOpEventArgs : InterOpEventArgs
    {
        Action<NetAppDataSaveRequestInterOpEventArgs> _callback = null;
        byte[] _data = null;

        public NetAppDataSaveRequestInterOpEventArgs(byte[] appData)
        {
            AppData = appData;
        }

        public Action<NetAppDataSaveRequestInterOpEventArgs> CallBack
        {
            get { return _callback; }
            set { _callback = value; }
        }

        public byte[] AppData
        {
            get { return _data; }
            set { _data = value; }
        }

        public void Fetch()
        {
            // The native save returns a handle that is cast to a task type and used by
            // `FetchGetData` for polling; a null `AppData` throws here.
            TaskId = (LLAPI.TaskType)Core.Net.bradaza_net_appdata_save(AppData, AppData.Length);
            Status = OperationStatus.InProgress;
        }

        public void FetchGetData()
        {
            // A nonzero native status means Completed; zero leaves the operation InProgress.
            Status = Convert.ToBoolean(Core.Net.bradaza_net_appdata_status((UInt32)TaskId)) ? OperationStatus.Completed : OperationStatus.InProgress;

            if (CallBack != null)
            {
                // The callback runs on every poll, including unfinished ones, and Task.Run runs
                // it asynchronously, so callers must check Status themselves.
                System.Threading.Tasks.Task.Run(() => CallBack(this));
            }
        }
    }
}
