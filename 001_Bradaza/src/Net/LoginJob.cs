/*
 * Logs in with an email and password as an asynchronous job and yields a user handle. Execute
 * rejects a missing email or password; otherwise it queues a login request with the single interop
 * queue manager. The request's Fetch marks it in progress and starts the native login.
 * FetchGetData later reads the status and, on success, the UTF-8 handle bytes, then runs the
 * callback on a thread-pool task. The callback maps the status code to an Auth.AuthError, stores
 * the handle on success, and completes the job.
 */
using Bradaza.Core;
using Bradaza.Utils;
using System;


namespace Bradaza.Net
{
    public class LoginJob : ApiJobWithResult<string, Auth.AuthError>
    {
        Auth.AuthError error;
        string userHandle;
        string email;
        string password;

        internal LoginJob(string email, string password)
        {
            this.name = "Bradaza.Net.LoginJob";
            this.email = email;
            this.password = password;
            this.function = Execute;
        }

        public override Auth.AuthError GetError()
        {
            return error;
        }

        public override string GetResult()
        {
            return userHandle;
        }

        bool? Execute(Job job)
        {
            var emailCheck = !string.IsNullOrEmpty(email);
            var passwordCheck = !string.IsNullOrEmpty(password);
            // If either value is null or empty, the job fails with InvalidEmailOrPassword and
            // nothing is sent.
            if (!emailCheck || !passwordCheck)
            {
                UnityEngine.Debug.LogError("Invalid email or password");
                error = Auth.AuthError.InvalidEmailOrPassword;
                this.CompleteWithFailure();
                return null;
            }

            NetLoginRequestInterOpEventArgs args = new NetLoginRequestInterOpEventArgs();
            args.email = email;
            args.password = password;

            args.CallBack = ( argsResult) =>
            {
                // Status code 0 maps to Success and -1 to InvalidEmailOrPassword. Any other code
                // maps to UnknownError.
                if (argsResult.statusCode == 0)
                    error = Auth.AuthError.Success;
                else if(argsResult.statusCode == -1)
                    error = Auth.AuthError.InvalidEmailOrPassword;
                else
                    error = Auth.AuthError.UnknownError;

                if (!argsResult.succeeded)
                {
                    this.CompleteWithFailure();
                }
                else
                {
                    // The handle is stored only on success, so after a failure GetResult returns
                    // null.
                    userHandle = argsResult.handle;
                    this.CompleteWithSuccess();
                }
            };

            SingletonSimple<Bradaza.Core.InterOpQueueManager>.Instance.RequestTask(args, this.id);

            return null;
        }

        internal class NetLoginRequestInterOpEventArgs : BaseNetLoginRequestInterOpEventArgs
        {
            public string email;
            public string password;

            public override OperationType OpType { get { return OperationType.NetLoginRequest; } }

            public override void Fetch()
            {
                // base.Fetch sets Status to InProgress before the native call stores the task id.
                base.Fetch();
                this.TaskId = (Bradaza.Core.LLAPI.TaskType)Bradaza.Core.Net.bradaza_net_login(email, password);
            }
        }
    }
}

namespace Bradaza.Net
{
    using Bradaza.Core;
    using System;
    using UnityEngine;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Subclasses override Fetch to start a native task and set TaskId. FetchGetData then reads the
    /// outcome for that id and runs the callback.
    /// </summary>
    internal abstract class BaseNetLoginRequestInterOpEventArgs : InterOpEventArgs
    {
        public string handle;
        public int statusCode;
        public bool succeeded = false;

        public Action<BaseNetLoginRequestInterOpEventArgs> CallBack { get; set; }
        
        public virtual void Fetch()
        {
            this.Status = OperationStatus.InProgress;
        }

        public void FetchGetData()
        {
            int length = 0;
            IntPtr result;
            // The native call returns the status and sets length and result to the handle's byte
            // count and buffer.
            int statusCode = Bradaza.Core.Net.bradaza_net_login_status((uint)this.TaskId, ref length, out result);
            this.statusCode = (int)statusCode;
            if (this.statusCode == 0)
            {
                this.Status = OperationStatus.Completed;
            }
            else
            {
                this.Status = OperationStatus.Error;
            }
            if (this.Status == OperationStatus.Completed)
            {
                // Exactly length bytes are copied and decoded as UTF-8, so a length of 0 gives an
                // empty handle.
                byte[] managedArray = new byte[length];
                Marshal.Copy(result, managedArray, 0, length);
                handle = Encoding.UTF8.GetString(managedArray);
                this.succeeded = true;
            }
            else Debug.LogWarning("Login failed with status code: " + this.statusCode);

            if (CallBack != null)
            {
                System.Threading.Tasks.Task.Run(() => CallBack(this));
            }

        }
    }
}
