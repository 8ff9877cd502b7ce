/*
 * Carries one native decimation request through the interop queue. The constructor stores the
 * source GUID, target GUID and options. Send serializes the options into unmanaged memory and
 * starts the native task. Receive frees that memory, fetches the result bytes, parses them into a
 * PrimitiveMeshContainer and then calls Finish to hand the object to CallBack. DiscardResults sets
 * a flag that Send and Receive check; a cancelled request ends as Cancelled without invoking the
 * callback.
 */
using System;
using Bradaza.Asset;
using Google.Protobuf;
using static Bradaza.Core.LLAPI;
using WelsaDex.Primitives;
using System.Runtime.InteropServices;
using Bradaza.Utils;
using UnityEngine;

namespace Bradaza.Core
{
    class DecimationGenereateMeshInterOpEventArgs : InterOpEventArgs
    {
        public Action<DecimationGenereateMeshInterOpEventArgs> CallBack { get; set; }
        public PrimitiveMeshContainer ResultMesh = null;
        override public OperationType OpType { get { return OperationType.DecimationGenerateMesh; } }
        /// <summary>
        /// m_optionsPtr holds the unmanaged copy of the options from Send until Receive frees it.
        /// </summary>
        DecimationOptions m_options = null;
        IntPtr m_optionsPtr = IntPtr.Zero;
        /// <summary>
        /// Raw status code from the native data call; only 1 is treated as success.
        /// </summary>
        protected int m_status = -1;
        string m_sourceMeshGUID = "";
        string m_decimatedGUID = "";

        public DecimationGenereateMeshInterOpEventArgs(string sourceMeshGUID, string decimatedGUID, DecimationOptions options)
        {
            Status = OperationStatus.NotStarted;
            m_sourceMeshGUID = sourceMeshGUID;
            m_decimatedGUID = decimatedGUID;
            m_options = options;
        }

        /// <summary>
        /// volatile so a flag set from another thread is seen by the next Send or Receive.
        /// </summary>
        private volatile bool m_cancelled = false;

        public void DiscardResults()
        {
            m_cancelled = true;
        }

        public void Send()
        {
            if (m_cancelled)
            {
                // switch straight to cancelled status to avoid wasted wrapper invoke
                Status = OperationStatus.Cancelled;
                return;
            }
            try
            {
                // Options cross to native code as a length plus a pointer to a byte copy. The
                // call's return becomes TaskId, which Receive uses to fetch the result. If
                // anything throws, Status is not set to InProgress.
                byte[] serializedOptions = m_options.ToByteArray();
                m_optionsPtr = Marshal.AllocHGlobal(serializedOptions.Length);
                Marshal.Copy(serializedOptions, 0, m_optionsPtr, serializedOptions.Length);
                TaskId = (TaskType)(Wrapper.bradaza_decimation_generate_mesh(
                    m_sourceMeshGUID,
                    m_decimatedGUID,
                    (ulong)serializedOptions.Length,
                    m_optionsPtr,
                    save: true));
                Status = OperationStatus.InProgress;
            }
            catch (Exception exc)
            {
                Debug.LogException(exc);
            }
        }
        public void Receive()
        {
            // Freed before the cancel check, so the options memory is released on every path out
            // of Receive.
            Marshal.FreeHGlobal(m_optionsPtr);
            if (m_cancelled)
            {
                Status = OperationStatus.Cancelled;
                return;
            }
            IntPtr meshMsgPtr = IntPtr.Zero;
            ulong msgLen = 0;
            try
            {
                // A non-1 status or an exception sets Error and still runs Finish, so Apply's
                // callback takes its failure branch.
                m_status = Wrapper.bradaza_decimation_generate_mesh_data((uint)TaskId, out msgLen, out meshMsgPtr);
                if (m_status != 1)
                {
                    Status = OperationStatus.Error;
                    Finish();
                    return;
                }
            }
            catch (Exception exc)
            {
                Debug.LogException(exc);
                Status = OperationStatus.Error;
                Finish();
                return;
            }
            // An empty or unparseable message still ends as Completed with ResultMesh null;
            // Apply's conversion job logs and fails in that case.
            if (msgLen != 0 && meshMsgPtr != IntPtr.Zero)
            {
                byte[] messageData = new byte[msgLen];
                Marshal.Copy(meshMsgPtr, messageData, 0, (int)msgLen);
                var container = new PrimitiveMeshContainer();
                if (container.ReadFromBytes(messageData))
                {
                    ResultMesh = container;
                }
                else
                {
                    ResultMesh = null;
                }
            }
            Status = OperationStatus.Completed;
            Finish();
        }

        void Finish()
        {
            if (CallBack != null)
            {
                // Task.Run runs the callback on a thread-pool thread, so handlers must not
                // touch Unity objects directly.
                System.Threading.Tasks.Task.Run(() => CallBack(this));
            }
        }
    }
}
