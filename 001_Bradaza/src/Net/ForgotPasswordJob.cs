/*
 * Requests a password reset for an email address as an asynchronous job. Execute fails at once on
 * a null or empty email; otherwise it fills a nested request object and hands it to the single
 * interop queue manager. That object's Fetch starts the native request and keeps its task id.
 * FetchGetData later reads the status for that id, sets Status and succeeded, and fires the
 * callback on a thread-pool task. The callback maps the status code to an Auth.AuthError and
 * completes the job, after which GetResult and GetError read the stored fields.
 */
using Bradaza.Utils;
using Bradaza.Core;
using System;
using UnityEngine.Networking;

namespace Bradaza.Net
{
    public class ForgotPasswordJob : ApiJobWithResult<bool, Auth.AuthError>
    {
        string email;
        Auth.AuthError error;
        bool success;

        internal ForgotPasswordJob(string email)
        {
            this.name = "Bradaza.Net.ForgotPasswordJob";
            this.email = email;
            this.function = Execute;
        }

        public override Auth.AuthError GetError()
        {
            return error;
        }

        public override bool GetResult()
        {
            return success;
        }

        bool? Execute(Job job)
        {
            // A null or empty email fails the job without queueing any request.
            if (string.IsNullOrEmpty(email))
            {
                UnityEngine.Debug.LogError("Invalid email" );
                error = Auth.AuthError.InvalidEmailOrPassword;
                this.CompleteWithFailure();

                return null;
            }

            NetForgotPasswordRequestInterOpEventArgs args = new NetForgotPasswordRequestInterOpEventArgs();
            args.email = email;
            args.OpType = OperationType.NetForgotPasswordRequest;
            args.CallBack = ( __ ) =>
            {
                success = !__.succeeded;
                success = __.Status == OperationStatus.Completed;

                // Status code 0 maps to Success and -1 to EmailNotRegistered. Any other code, such
                // as 5, maps to UnknownError.
                if(__.status_code == 0)
                    error = Auth.AuthError.Success;
                else if(__.status_code == -1)
                    error = Auth.AuthError.EmailNotRegistered;
                else
                    error = Auth.AuthError.UnknownError;

                if (!__.succeeded)
                {
                    this.CompleteWithFailure();
                }
                else this.CompleteWithSuccess();

            };

            SingletonSimple<Bradaza.Core.InterOpQueueManager>.Instance.RequestTask(args, job.id);

            return null;
        }

        internal class NetForgotPasswordRequestInterOpEventArgs : InterOpEventArgs
        {
            public string email;
            public int status_code;
            public bool succeeded = false;

            public Action<NetForgotPasswordRequestInterOpEventArgs> CallBack { get; set; }

            public void Fetch()
            {
                // Keeps the native task id so FetchGetData can query the status of this same
                // request, which means FetchGetData must run after this.
                this.TaskId = (Bradaza.Core.LLAPI.TaskType) Bradaza.Core.Net.bradaza_net_forgot_pass(email);
                this.Status = OperationStatus.InProgress;
            }

            public void FetchGetData()
            {
                int statusCode = Bradaza.Core.Net.bradaza_net_forgot_pass_status((uint) this.TaskId);
                this.status_code = (int)statusCode;

                if (this.status_code == 0)
                    this.Status = OperationStatus.Completed;
                else
                    this.Status = OperationStatus.Error;

                if (this.Status == OperationStatus.Completed)
                {
                    UnityEngine.Debug.Log("Forgot password token succesful");
                    this.succeeded = true;
                }
                else UnityEngine.Debug.Log("Forgot password token failed with status code: " + this.status_code);

                if (CallBack != null)
                {
                    // The callback runs on a thread-pool task, so the job's fields are written off
                    // the calling thread.
                    System.Threading.Tasks.Task.Run(() => CallBack(this));
                }
            }
        }
    }
}
