/*
 * Wraps an asset search as a native interop operation. Send serializes the protobuf request into
 * unmanaged memory, passes it to the native search call and stores the returned task id. Receive
 * later fetches the result by that task id, copies any returned bytes into Result and triggers the
 * callback. Send must run before Receive, because Receive depends on TaskId.
 */
using System;
using Bradaza.Core;
using Google.Protobuf;
using UnityEngine;
using System.Runtime.InteropServices;

namespace Bradaza.Asset
{
    internal class AssetSearchInteropEventArgs : InterOpEventArgs
    {
        public AssetSearchInteropEventArgs(AssetSearchRequest request) => Request = request;
        public override OperationType OpType { get => OperationType.AssetSearchRequest; }
        public Action<AssetSearchInteropEventArgs> CallBack { set; get; }
        protected AssetSearchRequest Request { set; get; }
        public byte[] Result { set; get; }

        public virtual void Send()
        {
            try
            {
                byte[] msg = Request.ToByteArray();
                // The unmanaged copy of the serialized request is freed once the native call
                // returns.
                IntPtr pProtobuf = Marshal.AllocHGlobal(msg.Length);
                Marshal.Copy(msg, 0, pProtobuf, msg.Length);

                TaskId = (Bradaza.Core.LLAPI.TaskType)Wrapper.bradaza_asset_search(pProtobuf, (uint)msg.Length);
                Marshal.FreeHGlobal(pProtobuf);

                Status = OperationStatus.InProgress;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Status = OperationStatus.Error;
            }
        }

        public virtual void Receive()
        {
            var status = Wrapper.bradaza_asset_search_result((uint)TaskId, out var pProtobuf, out var ProtobufLen);

            // A zero status from the native call means success, and any other value marks Error.
            if (status == 0)
                Status = OperationStatus.Completed;
            else
                Status = OperationStatus.Error;

            // Bytes are copied even when the status reports an error. If the length is zero,
            // Result keeps its previous value.
            if (ProtobufLen > 0)
            {
                Result = new byte[ProtobufLen];
                Marshal.Copy(pProtobuf, Result, 0, ProtobufLen);
            }
            Finish();
        }

        private void Finish()
        {
            if (CallBack != null)
            {
                // Task.Run runs the callback on a thread-pool thread, away from Unity's main
                // thread.
                System.Threading.Tasks.Task.Run(() => CallBack(this));
            }
        }
    }
}
