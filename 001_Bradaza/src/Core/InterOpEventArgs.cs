using System;
using System.Threading;

namespace Bradaza.Core
{
    /// <summary>
    /// Base of every request handed to InterOpQueueManager. Subclasses start their native task
    /// (which sets TaskId), read its results when the task's event arrives, and report through
    /// callbacks of their own. A request with no priority of its own is queued as Normal.
    /// </summary>
    [Serializable]
    public class InterOpEventArgs : EventArgs
    {
        public delegate void OnCompleteCallback();

        [field: NonSerialized]
        public virtual event OnCompleteCallback OnComplete;

        public virtual OperationType OpType { get; set; }
        public OperationStatus Status { get; set; }
        public LLAPI.TaskType TaskId { get; set; }
        public OperationPriority Priority { get; set; } = OperationPriority.Normal;
        public int ParentJobId { get; set; } = Job.kNoParentJobId;
        public DateTime TimeStamp { get; set; }
        [field: NonSerialized]
        public object SenderId { get; set; }
        /// <summary>
        /// When true the pull thread calls Free right after the result has been read. A request
        /// that reads its native data later sets it false and calls Free itself.
        /// </summary>
        public bool FreeImmediately { get; set; } = true;
        public string ErrorMessage { get; set; }

        private int _freed = 0;

        public InterOpEventArgs()
        {
        }

        /// <summary>
        /// Releases the native task and its results. Only the first call for a started task
        /// reaches the native library; a request with no task (id 0) frees nothing.
        /// </summary>
        public virtual void Free()
        {
            if ((uint)TaskId == 0)
            {
                return;
            }
            if (Interlocked.Exchange(ref _freed, 1) == 0)
            {
                Wrapper.bradaza_task_free((uint)TaskId);
            }
        }
    }
}
