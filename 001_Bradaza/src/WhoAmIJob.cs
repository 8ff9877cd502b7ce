/*
 * Asks the server who the current session belongs to and returns the id, handle, email and age.
 * Execute queues a WhoAmI interop, which carries no request message, on InterOpQueueManager under
 * the job id. Its callback stores the error message, parses any returned bytes into a WhoAmIResult
 * through SetResult and completes the job.
 */
using static Bradaza.Core.LLAPI;
using Bradaza.Net;
using Bradaza.Utils;

using System;

using TaskType = Bradaza.Core.LLAPI.TaskType;

namespace Bradaza {
    public class RestoreSessionResult
    {
		public String id;
		public String handle;
		public String email;
		public UInt32 age;
    }

    public class WhoAmIResult
    {
		public String id { get; set; }
		public String handle { get; set; }
		public String email { get; set; }
		public UInt32 age { get; set; }
    }

	public class WhoAmIJob : ApiJobWithResult<WhoAmIResult, String>
	{
        String message = null;
        WhoAmIResult result = null;

		internal WhoAmIJob() {
			this.name = "Bradaza.Net.WhoAmI";
			function = Execute;
		}

		bool? Execute(Job job)
		{
			WhoAmIInterop interop = new WhoAmIInterop {
				CallBack = (_args) => {
					// Completion with no payload still succeeds, leaving GetResult null.
					message = _args.ErrorMessage;
					if (_args.Status == OperationStatus.Completed) {
						if (_args.Result != null)
							SetResult(_args.Result);
						CompleteWithSuccess();
					}
					else
						CompleteWithFailure();
				}
			};

			SingletonSimple<Core.InterOpQueueManager>.Instance.RequestTask(interop, job.id);
			return null;
		}

		internal void SetResult(byte[] data) {
            // The response's PersonId becomes the result's id; the other three fields copy across
            // by name.
            Net.Messages.NetWhoAmIResponse protoResult = Net.Messages.NetWhoAmIResponse.Parser.ParseFrom(data);
            
            result = new WhoAmIResult {
            	id = protoResult.PersonId,
            	handle = protoResult.Handle,
            	email = protoResult.Email,
            	age = protoResult.Age,
            };
            
        }

        public override string GetError()
        {
            return message;
        }

        public override WhoAmIResult GetResult()
        {
            return result;
        }

		private class WhoAmIInterop : NetRequestInterOpEventArgs
		{
			/// <summary>
			/// Only NetType is set, so the request sends no Message.
			/// </summary>
			public WhoAmIInterop() => NetType = Core.Net.Type.WhoAmI;
		}
	}
}
