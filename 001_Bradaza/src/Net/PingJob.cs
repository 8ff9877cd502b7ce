/*
 * Runs a native ping request as an asynchronous job with no result value. Execute queues a request
 * object with the single interop queue manager. Its Fetch starts the native ping and keeps the
 * task id, and FetchGetData reads that task's status and runs the callback on a thread-pool task.
 * The callback completes the job with success or failure according to succeeded.
 */
using Bradaza.Core;
using static Bradaza.Core.LLAPI;
using Bradaza.Net;
using Bradaza.Utils;
using System;

namespace Bradaza.Net
{
    public class PingJob : ApiJobNoResult
    {
        internal PingJob()
        {
            this.name = "Bradaza.Net.PingJob";
            this.function = Execute;
        }

        bool? Execute(Job job)
        {
            NetPingRequestInterOpEventArgs args = new NetPingRequestInterOpEventArgs();
            args.CallBack = ( argsResult ) =>
            {
                // succeeded defaults to false, so only a Completed status completes the job
                // successfully.
                if(!argsResult.succeeded)
                {
                    this.CompleteWithFailure();
                }
                else this.CompleteWithSuccess();
            };

            SingletonSimple<Bradaza.Core.InterOpQueueManager>.Instance.RequestTask(args, this.id);
            return null;
        }

        internal class NetPingRequestInterOpEventArgs : InterOpEventArgs
        {

            public bool succeeded = false;

            public Action<NetPingRequestInterOpEventArgs> CallBack { get; set; }

            public void Fetch()
            {
                this.TaskId = (TaskType)Bradaza.Core.Net.bradaza_net_ping();
                this.Status = OperationStatus.InProgress;
            }

            public void FetchGetData()
            {

                // Any nonzero native status counts as Completed and zero counts as Error, because
                // Convert.ToBoolean treats nonzero as true.
                this.Status = Convert.ToBoolean( Bradaza.Core.Net.bradaza_net_ping_status((uint)this.TaskId)) ? OperationStatus.Completed : OperationStatus.Error;

                if (this.Status == OperationStatus.Completed)
                {
                    UnityEngine.Debug.Log("Ping succesful");
                    this.succeeded = true;
                }
                else
                {
                    UnityEngine.Debug.Log("Ping failed");
                    this.succeeded = false;
                }

                if (CallBack != null)
                {
                    System.Threading.Tasks.Task.Run(() => CallBack(this));
                }
            }
        }
    }
}
