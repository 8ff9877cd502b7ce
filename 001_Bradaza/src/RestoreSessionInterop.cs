/*
 * Restores a session by id through the interop queue: the job function validates the id, builds a
 * RestoreSession request carrying it and enqueues it under the job's id. The callback later stores
 * the error message, parses any result bytes, and completes the job with success or failure;
 * GetError and GetResult read that stored state.
 */
using UnityEngine;
using Google.Protobuf;

using Bradaza.Core;
using static Bradaza.Core.Net;
using Bradaza.Net.Messages;
using Bradaza.Utils;


namespace Bradaza
{
	public class RestoreSessionJob : ApiJobWithResult<RestoreSessionResult, string>
	{
		string message;
		string Id;
		RestoreSessionResult result;

		internal RestoreSessionJob(string id) {
			name = "Bradaza.Net.RestoreSession: " + id;
			Id = id;
			this.function = Execute;
		}

		class RestoreSessionInterop : Bradaza.Net.NetRequestInterOpEventArgs
		{
			public RestoreSessionInterop(string id) : base () 
			{
				this.NetType = Type.RestoreSession;
				this.Message = new NetStringRequest {
					ID = id
				};
			}
		}

		/// <summary>
		/// Both paths return null; the outcome is reported through CompleteWithSuccess or
		/// CompleteWithFailure instead.
		/// </summary>
		bool? Execute(Job job) {
			if (string.IsNullOrEmpty(Id)) {
				UnityEngine.Debug.LogError("Invalid Id");
				this.message = "Invalid ID";
				CompleteWithFailure();
				return null;
			}

			// Create Interop Event for the request & set the data via the custom interop
			var interopEvent = new RestoreSessionInterop(Id);
			interopEvent.CallBack = delegate(Bradaza.Net.NetRequestInterOpEventArgs _args) {
				// Copied on every status, so GetError returns the response's message even after
				// success.
				message = _args.ErrorMessage;
				if (_args.Status == OperationStatus.Completed)
				{
					// A completed response with no bytes still succeeds, leaving GetResult null.
					if (_args.Result != null)
						SetResult(_args.Result);

					CompleteWithSuccess();
				} else {
					CompleteWithFailure();
				}
			};

			// enqueue the request in a separate task
			InterOpQueueManager.Instance.RequestTask(interopEvent, job.id);
			
			return null;
		}

		internal void SetResult(byte[] data) {
			// Response bytes are parsed as a NetWhoAmIResponse, and malformed bytes make ParseFrom
			// throw.
			NetWhoAmIResponse m = NetWhoAmIResponse.Parser.ParseFrom(data);
			this.result = new RestoreSessionResult{
				id = m.PersonId,
				handle = m.Handle,	
				email = m.Email,
				age = m.Age
			};
		}

		public override string GetError() {
			return this.message;
		}

		public override RestoreSessionResult GetResult() {
			return this.result;
		}

	}
}
