/*
 * Fetches the list of app GUIDs and their names through the native layer as an asynchronous job.
 * Execute queues a nested request object with the single interop queue manager. Its Send starts
 * the native task, and Receive later copies the returned string arrays into managed lists before
 * invoking the callback on a thread-pool task. The callback wraps those lists in a
 * GetAppGUIDsResult on success, or sets a fixed error message on failure, and then completes the
 * job.
 */
using Bradaza.Utils;
using Bradaza.Core;
using System;
using UnityEngine.Networking;
using System.Collections.Generic;

namespace Bradaza.Net
{
    public class GetAppGUIDsJob : ApiJobWithResult<GetAppGUIDsJob.GetAppGUIDsResult, string>
    {
        string message;
        GetAppGUIDsResult result;

        internal GetAppGUIDsJob()
        {
            this.name = "Bradaza.Net.GetAppGUIDsJob";
            this.function = Execute;
        }

        public override string GetError()
        {
            return message;
        }

        public override GetAppGUIDsResult GetResult()
        {
            return result;
        }

        bool? Execute(Job job)
        {
            NetGetAppGUIDsInterOpEventArgs args = new NetGetAppGUIDsInterOpEventArgs();
            args.CallBack = ( _args ) =>
            {
                if(args.Status != OperationStatus.Completed)
                {
                    message = "Failed to get app GUIDs";
                    this.CompleteWithFailure();
                }
                else
                {
                    result = new GetAppGUIDsResult();
                    // The result refers to the request's own lists rather than copies of them.
                    result.guids = args.GUIDs;
                    result.names = args.Names;
                    
                    this.CompleteWithSuccess();
                }
            };

            SingletonSimple<Bradaza.Core.InterOpQueueManager>.Instance.RequestTask(args, job.id);
            return null;
        }

        internal class NetGetAppGUIDsInterOpEventArgs : InterOpEventArgs
        {
            public override OperationType OpType { get { return OperationType.NetGetAppGUIDs; } }

            public Action<NetGetAppGUIDsInterOpEventArgs> CallBack { get; set; }
            public List<string> GUIDs = new List<string>();
            public List<string> Names = new List<string>();

            public void Send()
            {
                this.TaskId = (Bradaza.Core.LLAPI.TaskType)Bradaza.Core.Net.bradaza_net_get_app_guids();
                this.Status = OperationStatus.InProgress;
            }

            public void Receive()
            {
                long size = 0;
                IntPtr guidArray = IntPtr.Zero;
                IntPtr nameArray = IntPtr.Zero;
                // On status 0, size entries are read from each returned pointer. guidArray and
                // nameArray are treated as parallel arrays of pointers to ANSI strings.
                var statusCode = Bradaza.Core.Net.bradaza_net_get_app_guids_data((uint)this.TaskId, ref size, ref guidArray, ref nameArray);

                this.Status = statusCode == 0 ? OperationStatus.Completed : OperationStatus.Error;

                if (statusCode == 0)
                {
                    // Entry i of the GUID array pairs with entry i of the name array. For a size
                    // of 3, both lists gain three items in the same order.
                    IntPtr[] ptrs = new IntPtr[size];
                    IntPtr[] namePtrs = new IntPtr[size];
                    System.Runtime.InteropServices.Marshal.Copy(guidArray, ptrs, 0, (int)size);
                    System.Runtime.InteropServices.Marshal.Copy(nameArray, namePtrs, 0, (int)size);
                    for (int i = 0; i < size; i++)
                    {
                        IntPtr guidPtr = ptrs[i];
                        IntPtr namePtr = namePtrs[i];
                        string guid = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(guidPtr);
                        string name = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(namePtr);
                        GUIDs.Add(guid);
                        Names.Add(name);
                    }
                }
                // This is reached on error too, so the callback hears about failures as well, with
                // both lists left empty.
                if (CallBack != null)
                {
                    System.Threading.Tasks.Task.Run(() => CallBack(this));
                }

            }
        }

        /// <summary>
        /// Holds two parallel lists, where names[i] is the name for guids[i].
        /// </summary>
        public class GetAppGUIDsResult
        {
            public List<string> guids;
            public List<string> names;
        }
    }
}
