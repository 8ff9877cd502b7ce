/*
 * Asks the native core for the morphable paired between a target mesh and a paired mesh. Send
 * starts the native task from TargetMeshGuid and PairedMeshGuid and keeps its TaskId. Receive then
 * reads the result: it leaves Found false when the core returns no bytes and sets it true once the
 * bytes parse into TargetMorphable. Every path through Receive ends in Finish.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Bradaza.Asset;

namespace Bradaza.Core
{
    class PairedMorphableRequestInterOpEventArgs : InterOpEventArgs
    {
        public string TargetMeshGuid;
        public string PairedMeshGuid;
        public PrimitiveMorphableContainer TargetMorphable = null;
        /// <summary>
        /// Stays false on error and on an empty result, so check it together with Status rather
        /// than relying on TargetMorphable alone.
        /// </summary>
        public bool Found = false;

        Action<PairedMorphableRequestInterOpEventArgs> _callBack;
        public Action<PairedMorphableRequestInterOpEventArgs> CallBack
        {
            get
            {
                return _callBack;
            }
            set
            {
                _callBack = value;
            }
        }

        public override OperationType OpType
        {
            get
            {
                return OperationType.ProjectionPairedMorphable;
            }
        }

        public void Send()
        {
            try
            {
                TaskId = Wrapper.bradaza_projection_paired_morphable(
                    TargetMeshGuid,
                    PairedMeshGuid);

                Status = OperationStatus.InProgress;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);

                Status = OperationStatus.Error;
            }
        }

        public void Receive()
        {
            IntPtr IP = new IntPtr();

            UInt64 nBytes = 0;
            int ret = 0;
            ret = Wrapper.bradaza_projection_paired_morphable_data(TaskId, out nBytes, out IP);
            // A negative code is an error; because nBytes is unsigned, the nBytes <= 0 branch
            // below is reached only when nBytes is exactly 0.
            if (ret < 0)
            {
                UnityEngine.Debug.LogError("Failed to fetch morphable for: " + TargetMeshGuid + " and paired: " + PairedMeshGuid);
                Status = OperationStatus.Error;
                this.Finish();
                return;
            }
            else if (nBytes <= 0)
            {
                //should only happen if not found
                Status = OperationStatus.Completed;
                this.Finish();
                return;
            }

            try
            {
                //duplicate data as the core will free
                byte[] data = new byte[(int)nBytes];

                Marshal.Copy(IP, data, 0, (int)nBytes);

                // Assigned before parsing, so if ReadFromBytes throws, TargetMorphable is non-null
                // while Found stays false and Status is Error.
                TargetMorphable = new PrimitiveMorphableContainer();
                TargetMorphable.ReadFromBytes(data);
                Found = true;
                Status = OperationStatus.Completed;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);

                Status = OperationStatus.Error;
            }

            Finish();
        }

        private void Finish()
        {
            if (CallBack != null)
            {
                // Task.Run runs the callback on a thread-pool thread, so the callback must not
                // touch Unity objects directly.
                System.Threading.Tasks.Task.Run(() => CallBack(this));
            }
        }
    }
}
