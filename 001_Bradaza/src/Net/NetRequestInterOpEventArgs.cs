using System;
using System.Runtime.InteropServices;
using System.Text;
using Bradaza.Core;
using Google.Protobuf;
using UnityEngine;

namespace Bradaza.Net
{
    /// <summary>
    /// One request to the shop and session service. Subclasses set NetType and, when the request
    /// has a body, Message. Send hands both to the native layer; Receive reads the reply: on
    /// success Result holds the response message bytes (empty for a reply without payload), on
    /// failure ErrorMessage holds the service's text. CallBack then runs on a thread-pool thread.
    /// </summary>
    internal class NetRequestInterOpEventArgs : InterOpEventArgs
    {
        public override OperationType OpType { get => OperationType.NetRequest; }
        public Core.Net.Type NetType { set; get; }
        public IMessage Message { set; get; }
        public Action<NetRequestInterOpEventArgs> CallBack { set; get; }
        public byte[] Result { set; get; }

        public virtual void Send()
        {
            IntPtr pProtobuf = IntPtr.Zero;
            try
            {
                // A request without a message is sent as a null pointer and length 0. The native
                // call copies the bytes, so the buffer is freed as soon as it returns.
                byte[] msg = Message != null ? Message.ToByteArray() : new byte[0];
                if (msg.Length > 0)
                {
                    pProtobuf = Marshal.AllocHGlobal(msg.Length);
                    Marshal.Copy(msg, 0, pProtobuf, msg.Length);
                }
                TaskId = (Bradaza.Core.LLAPI.TaskType)Wrapper.bradaza_net_request((int)NetType, pProtobuf, (uint)msg.Length);
                Status = OperationStatus.InProgress;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Status = OperationStatus.Error;
            }
            finally
            {
                if (pProtobuf != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pProtobuf);
                }
            }
        }

        public virtual void Receive()
        {
            // 0 is success. The returned bytes are the reply message on success and an UTF-8
            // error text otherwise.
            var status = Wrapper.bradaza_net_response((uint)TaskId, (int)NetType, out var pData, out var dataLen);
            byte[] data = new byte[dataLen > 0 ? dataLen : 0];
            if (dataLen > 0 && pData != IntPtr.Zero)
            {
                Marshal.Copy(pData, data, 0, dataLen);
            }

            if (status == 0)
            {
                Status = OperationStatus.Completed;
                Result = data;
            }
            else
            {
                Status = OperationStatus.Error;
                ErrorMessage = data.Length > 0 ? Encoding.UTF8.GetString(data) : ("Net request " + NetType + " failed: " + status);
            }
            Finish();
        }

        private void Finish()
        {
            if (CallBack != null)
            {
                System.Threading.Tasks.Task.Run(() => CallBack(this));
            }
        }
    }
}
