/*
 * Runs a logout as an asynchronous job. Execute queues a logout request with the single interop
 * queue manager and returns null. The request's callback later stores the error message and
 * success flag and completes the job, and GetResult and GetError then report those stored values.
 */
using Bradaza.Core;
using Bradaza.Net;
using Bradaza.Utils;
using System;

namespace Bradaza
{
    public class LogoutJob : ApiJobWithResult<bool, string>
    {
        string message;
        bool success;

        internal LogoutJob()
        {
            this.name = "Bradaza.Net.Logout";
            this.function = Execute;
        }

        bool? Execute(Job job)
        {
            LogoutInterop args = new LogoutInterop();
            // Runs when the queued request finishes. The message is copied whether or not the
            // logout succeeded.
            args.CallBack = (_args) => {
                message = _args.ErrorMessage;
                // The success flag is set before completion is signalled.
                if (_args.Status == OperationStatus.Completed) {
                    success = true;
                    this.CompleteWithSuccess();
                } else {
                    success = false;
                    this.CompleteWithFailure();
                }
            };

            SingletonSimple<Bradaza.Core.InterOpQueueManager>.Instance.RequestTask(args, job.id);
            return null;
        }

        public override string GetError()
        {
            return message;
        }

        public override bool GetResult()
        {
            return success;
        }

        class LogoutInterop : NetRequestInterOpEventArgs
        {
            public LogoutInterop()
            {
                this.NetType = Bradaza.Core.Net.Type.LogOut;
            }
        }
    }
}
