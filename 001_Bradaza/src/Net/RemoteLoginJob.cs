/*
 * Logs in with a remote identity and password and yields the user handle, with an AuthError
 * describing the outcome. Execute checks the inputs, then builds a login interop, sets a callback
 * and queues it on InterOpQueueManager under this job's id. The interop's Fetch lets the base
 * class prepare it, then starts the native remote login and keeps the returned task handle. The
 * callback receives the base login args, maps their status code, and either stores the handle and
 * succeeds or fails.
 */
using System;
using UnityEngine;

using Bradaza.Core;
using Bradaza.Utils;
using static Bradaza.Auth;

namespace Bradaza.Net
{
    public class RemoteLoginJob : ApiJobWithResult<String, AuthError>
    {
        private string                  remoteType;
        private string                  remoteId;
        private string                  password;
        private AuthError          error;
        private String          userHandle;

        internal RemoteLoginJob(string remoteType, string remoteId, string password)
        {
            name = "Bradaza.Net.RemoteLoginJob";
            this.remoteType = remoteType;
            this.remoteId = remoteId;
            this.password = password;
            function = Execute;
        }

        public override AuthError GetError()
        {
            return error;
        }
        public override String GetResult()
        {
            return userHandle;
        }

        private bool? Execute(Job job)
        {
            // remoteType is not checked here; only a null or empty remoteId or password stops the
            // job.
            bool validRemoteId = !String.IsNullOrEmpty(remoteId);
            bool validPassword = !String.IsNullOrEmpty(password);
            if(!validRemoteId ||  !validPassword)
            {
                Debug.LogError("Invalid email or password");
                // The error is assigned before completion, so anything reacting to completion
                // reads it.
                error = AuthError.InvalidEmailOrPassword;
                CompleteWithFailure();
                return null;
            }

            NetLoginRemoteRequestInterOpEventArgs interOpArgs = new NetLoginRemoteRequestInterOpEventArgs();
            interOpArgs.remoteType = this.remoteType;
            interOpArgs.remoteId = this.remoteId;
            interOpArgs.password = this.password;

            // define a function that should be called when this interop task is complete
            interOpArgs.CallBack = (BaseNetLoginRequestInterOpEventArgs argsResult) =>
            {
                // 0 maps to Success, -1 to InvalidEmailOrPassword and any other code to
                // UnknownError. The error is set before the succeeded check, so a failed job still
                // reports it.
                switch (argsResult.statusCode)
                {
                    case 0: error = AuthError.Success; break;
                    case -1: error = AuthError.InvalidEmailOrPassword; break;
                    default: error = AuthError.UnknownError; break;
                }

                if (!argsResult.succeeded)
                {
                    CompleteWithFailure();
                    return;
                }

                // userHandle is written only on the success path.
                userHandle = argsResult.handle;
                CompleteWithSuccess();
            };

            SingletonSimple<InterOpQueueManager>.Instance.RequestTask(interOpArgs, this.id);

            return null;
        }

        // inner class that defines the interop event's lifecycle
        internal class NetLoginRemoteRequestInterOpEventArgs : BaseNetLoginRequestInterOpEventArgs
        {
            public string remoteType;
            public string remoteId;
            public string password;

            public override OperationType OpType => OperationType.NetLoginRemoteRequest;

            public override void Fetch()
            {
                // The base Fetch runs before the native login starts, and TaskId is then assigned
                // from the native call's return value.
                base.Fetch();

                LLAPI.TaskType task = (LLAPI.TaskType)Core.Net.bradaza_net_login_remote(remoteType, remoteId, password);
                TaskId = task;
            }
        }
    }
}
