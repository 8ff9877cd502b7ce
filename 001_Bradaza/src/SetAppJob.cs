/*
 * Registers an app id and secret key with the network layer. Execute checks both values and queues
 * a SetAppInterop carrying them on the InterOpQueueManager. The callback then records ErrorMessage
 * and ends the job as succeeded or failed.
 */
using System;
using Bradaza.Core;
using Bradaza.Utils;
using Bradaza.Net;
using Bradaza.Net.Messages;
using Bradaza.Utils;

namespace Bradaza
{
    public class SetAppJob : ApiJobWithResult<string, bool>
    {
        public string message;
        private ulong appId;
        private string secretKey;

        internal SetAppJob(ulong appId, string secretKey)
        {
            // Only the app id goes into the job name; the secret key is left out of it.
            name = string.Format("Bradaza.Net.SetAppJob: appid = {0}", appId);
            this.appId = appId;
            this.secretKey = secretKey;
            function = Execute;
        }

        /// <summary>
        /// The result is the message stored by the callback, which holds ErrorMessage even after
        /// success. GetError is what reports whether the job succeeded.
        /// </summary>
        public override string GetResult()
        {
            return this.message;
        }

        public override bool GetError()
        {
            return wasSuccess != null && wasSuccess.Value;
        }

        private bool? Execute(Job job)
        {
            // appId is a ulong, so this test rejects only zero; a null or empty key also fails the
            // job before any request is queued.
            if (appId <= 0 || string.IsNullOrEmpty(secretKey))
            {
                UnityEngine.Debug.LogError("Invalid AppId or SecretKey");
                CompleteWithFailure();
                return null;
            }

            var setAppInterop = new SetAppInterop(appId, secretKey);
            setAppInterop.CallBack = (_args) =>
            {
                message = _args.ErrorMessage;
                if (_args.Status == OperationStatus.Completed)
                {
                    CompleteWithSuccess();
                }
                else
                    CompleteWithFailure();
            };

            SingletonSimple<InterOpQueueManager>.Instance.RequestTask(setAppInterop, job.id);
            return null;
        }

        class SetAppInterop : NetRequestInterOpEventArgs
        {
            public SetAppInterop(ulong appId, string secretKey)
            {
                NetType = Core.Net.Type.SetApp;
                
                NetSetAppRequest reqObject = new NetSetAppRequest();
                reqObject.AppId = appId;
                reqObject.SecretKey = secretKey;
                Message = reqObject;
            }
        }
    }
}
