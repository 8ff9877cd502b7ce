using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WelsaDex.Primitives;
using UnityEngine;

namespace Bradaza.Core
{
    /// <summary>
    /// Imports an .mr resource file into the asset store. Send starts the native import; Receive
    /// reads how many records went in and their headers, in file order, then fires the callback on
    /// a thread-pool thread, on success and on error.
    /// </summary>
    internal class MRImportInterOpEventArgs : InterOpEventArgs
    {
        public MRImportInterOpEventArgs(string path)
        {
            Path = path;
            ReturnedPrimitiveHeaders = new List<PrimitiveBase>();
        }

        public override OperationType OpType { get => OperationType.MRImportRequest; }
        public string Path { get; set; }
        public Action<MRImportInterOpEventArgs> CallBack { get; set; }
        public List<PrimitiveBase> ReturnedPrimitiveHeaders { get; set; }

        public virtual void Send()
        {
            TaskId = (LLAPI.TaskType)Wrapper.bradaza_resource_import(Path);
            Status = OperationStatus.InProgress;
        }

        public virtual void Receive()
        {
            int count = 0;
            // 1 is success; count is then the number of records imported.
            Status = Wrapper.bradaza_resource_import_status((uint)TaskId, out count) == 1
                ? OperationStatus.Completed
                : OperationStatus.Error;

            if (Status == OperationStatus.Completed && count > 0)
            {
                IntPtr lensPtr;
                IntPtr headersPtr;
                Wrapper.bradaza_resource_import_data((uint)TaskId, out lensPtr, out headersPtr);
                var lens = new int[count];
                var headers = new IntPtr[count];
                Marshal.Copy(lensPtr, lens, 0, count);
                Marshal.Copy(headersPtr, headers, 0, count);
                for (var i = 0; i < count; i++)
                {
                    PrimitiveBase header = null;
                    if (headers[i] != IntPtr.Zero && lens[i] > 0)
                    {
                        var bytes = new byte[lens[i]];
                        Marshal.Copy(headers[i], bytes, 0, lens[i]);
                        header = UnityWrapper.ConvertToPrimitiveBase(bytes);
                    }
                    ReturnedPrimitiveHeaders.Add(header);
                }
            }
            else if (Status == OperationStatus.Error)
            {
                ErrorMessage = "Unable to import resource: " + Path;
                Debug.LogError(ErrorMessage);
            }

            if (CallBack != null)
            {
                System.Threading.Tasks.Task.Run(() => CallBack(this));
            }
        }
    }
}
