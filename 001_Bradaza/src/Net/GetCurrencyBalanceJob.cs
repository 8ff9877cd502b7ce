/*
 * Looks up the balance for one currency type as an asynchronous job. Execute rejects a null or
 * empty type; otherwise it queues a request carrying a NetStringRequest with the single interop
 * queue manager. On completion, the callback stores the error message, parses any returned bytes
 * into a GetCurrencyBalanceResult via SetResult, and completes the job.
 */
using Bradaza.Utils;
using Bradaza.Core;
using System;
using Google.Protobuf;
using Bradaza.Net.Messages;
using UnityEngine;

namespace Bradaza.Net
{
    public class GetCurrencyBalanceJob : ApiJobWithResult<GetCurrencyBalanceJob.GetCurrencyBalanceResult, string>
    {
        string message;
        GetCurrencyBalanceResult result;
        string currencyType;
        internal GetCurrencyBalanceJob(string currencyType)
        {
            this.name = string.Format("Bradaza.Net.GetCurrencyBalanceJob: currencyType = {0}", currencyType);
            this.currencyType = currencyType;
            this.function = Execute;
        }

        public override GetCurrencyBalanceResult GetResult()
        {
            return result;
        }

        public override string GetError()
        {
            return message;
        }

        bool? Execute(Job job)
        {
            // A null or empty type fails the job without sending a request, and message stays
            // null.
            if (string.IsNullOrEmpty(currencyType)) {
                Debug.LogError("Invalid Currency Type");
                this.CompleteWithFailure();
                return null;
            }

            GetCurrencyBalanceInterop args = new GetCurrencyBalanceInterop(currencyType);
            args.CallBack = (_args) => {
                message = _args.ErrorMessage;
                if (_args.Status == OperationStatus.Completed) {
                    // Without a payload the job still succeeds, but GetResult returns null.
                    if (_args.Result != null)
                        SetResult(_args.Result);
                    
                    this.CompleteWithSuccess();
                } else {
                    this.CompleteWithFailure();
                }
            };

            SingletonSimple<Bradaza.Core.InterOpQueueManager>.Instance.RequestTask(args, job.id);
            return null;
        }

        class GetCurrencyBalanceInterop : NetRequestInterOpEventArgs
        {
            public GetCurrencyBalanceInterop(string id)
            {
                this.NetType = Bradaza.Core.Net.Type.GetCurrencyBalance;
                // The currency type is sent in the message's ID field.
                this.Message = new NetStringRequest() { ID = id };
            }
        }

        void SetResult(byte[] data)
        {
            var response = NetGetCurrencyBalanceResponse.Parser.ParseFrom(data);
            // balance takes the display string from the response, while balanceAmount keeps the
            // numeric Balance value.
            result = new GetCurrencyBalanceResult() {
                currency = response.Currency,
                balance = response.DisplayBalance,
                balanceAmount = response.Balance,
            };
        }

        /// <summary>
        /// Pairs a display form of the balance with its raw unsigned amount.
        /// </summary>
        public class GetCurrencyBalanceResult
        {
            public string currency;
            public string balance;
            public uint balanceAmount;
        }
    }
}
