/*
 * Registers a remote identity (a type and an id) with a handle and password through a native call,
 * reporting a boolean outcome and an AuthError. Execute copies the four strings onto an interop
 * object, sets its callback and queues it on InterOpQueueManager under the job id. The interop's
 * Fetch starts the native registration and stores the task handle. FetchGetData then reads the
 * native status code, sets Status and hands itself to the callback, which maps the code to an
 * AuthError and completes the job.
 */
using Bradaza.Core;
using Bradaza.Utils;
using System;
using UnityEngine;

namespace Bradaza.Net
{
    public class RegisterRemoteJob : ApiJobWithResult<bool, Auth.AuthError>
    {
        private string                  remoteType;
        private string                  remoteId;
        private string                  handle;
        private string                  password;
        private Auth.AuthError          error;
        private bool          success;

        internal RegisterRemoteJob(string remoteType, string remoteId, string handle, string password)
        {
            name = "Bradaza.Net.RegisterRemote";
            this.remoteType = remoteType;
            this.remoteId = remoteId;
            this.handle = handle;
            this.password = password;
            function = Execute;
        }

        public override Auth.AuthError GetError()
        {
            return error;
        }
        public override bool GetResult()
        {
            return success;
        }

        private bool? Execute(Job job)
        {
            NetRegisterRemoteRequestInterOpEventArgs interop = new NetRegisterRemoteRequestInterOpEventArgs();
            interop.remoteType = this.remoteType;
            interop.remoteId = this.remoteId;
            interop.handle = this.handle;
            interop.password = this.password;
			interop.CallBack = (_args) =>
			{
				// FetchGetData marks the operation Completed only when status_code is 0, so on
				// that path success follows from a zero code.
				success = _args.Status == OperationStatus.Completed;

				// Codes map as 0 to Success, -1 to InvalidEmailOrPassword, -2 to EmailInUse, and
				// any other value, e.g. -5, to UnknownError.
				switch (_args.status_code)
				{
					case 0: error = Auth.AuthError.Success; break;
					case -1: error = Auth.AuthError.InvalidEmailOrPassword; break;
					case -2: error = Auth.AuthError.EmailInUse; break;
					default: error = Auth.AuthError.UnknownError; break;
				}

				if (success)
					job.CompleteWithSuccess();
				else
					job.CompleteWithFailure();
			};
			SingletonSimple<InterOpQueueManager>.Instance.RequestTask(interop, job.id);

            return null;
        }

		internal class NetRegisterRemoteRequestInterOpEventArgs : InterOpEventArgs
		{
			public string remoteType;
			public string remoteId;
			public string handle;
			public string password;
			public int status_code;

			public override OperationType OpType => OperationType.NetRegisterRemoteRequest;

			public void Fetch()
			{
				// The native call's return value becomes TaskId, and FetchGetData casts it back to
				// uint to ask for the status, so Fetch has to run first.
				TaskId = (LLAPI.TaskType)Core.Net.bradaza_net_register_remote(remoteType, remoteId, handle, password);
				Status = OperationStatus.InProgress;
			}

			public void FetchGetData()
			{
				Debug.Log("FetchGetData");
				status_code = Core.Net.bradaza_net_register_status((uint)TaskId);
                if (status_code == 0)
                {
                    Status = OperationStatus.Completed;
                }
				else
				{
					Status = OperationStatus.Error;
				}
				if (Status == OperationStatus.Completed)
				{
					Debug.Log("Register remote succesful");
				}
				else
				{
					Debug.Log("Register remote failed with status code: " + status_code);
				}
				// With no callback set, the status is only logged and nothing completes the job.
				if (CallBack != null)
				{
					// Task.Run runs the callback asynchronously, so the job completes off the
					// calling thread and after this method returns.
					System.Threading.Tasks.Task.Run(() => CallBack(this));
				}
			}

			private Action<NetRegisterRemoteRequestInterOpEventArgs> m_callBack;
			public Action<NetRegisterRemoteRequestInterOpEventArgs> CallBack { get => m_callBack; set => m_callBack = value; }
		}


	}
}
