/*
 * Fetches the shop configuration for one app: its asset category id, cart configurations and
 * currencies. The constructor records the app id, puts it in the job name and points the job's
 * function at Execute. Execute rejects an id of zero and sends a NetIDRequest through
 * InterOpQueueManager. Its callback saves the error message and, on a Completed status, passes the
 * response bytes to SetResult before completing the job. Callers read GetResult and GetError once
 * the job has finished; the result stays null if the request failed or returned no bytes.
 */
using System;
using Bradaza.Core;
using static Bradaza.Core.LLAPI;
using Bradaza.Net.Messages;
using Bradaza.Utils;
using System.Collections.Generic;
using UnityEngine;


namespace Bradaza.Net
{
    public class GetAppShopInfoJob : ApiJobWithResult<GetAppShopInfoJob.GetAppInfoResult, string>
    {
        private string message;
        private GetAppInfoResult result;

        private UInt64 appId;

        public GetAppShopInfoJob(ulong appId)
        {
            this.name = "Bradaza.Net.GetAppInfo: " + appId;
            this.appId = appId;
            this.function = Execute;
        }

        /// <summary>
        /// A plain copy of one cart configuration from the response, so that callers do not depend
        /// on the message types.
        /// </summary>
        public class CartConfig
        {
            public UInt64 id;
            public string name;
            public List<string> tags;
            public List<string> acceptedCurrency;
            public UInt64 rootCategoryID;

            public CartConfig()
            {
                tags = new List<string>();
                acceptedCurrency = new List<string>();
            }
        }

        public class GetAppInfoResult
        {
            public UInt64 assetCategoryID;
            public List<CartConfig> cartConfigs;
            public List<CartCurrency> currencies;
        }

        public override GetAppInfoResult GetResult()
        {
            return this.result;
        }

        public override string GetError()
        {
            return this.message;
        }

        class GetAppShopInfoInterop : NetRequestInterOpEventArgs
        {
            public GetAppShopInfoInterop(UInt64 id)
            {
                NetType = Bradaza.Core.Net.Type.GetAppInfo;
                var message = new NetIDRequest();
                message.ID = id;
                Message = message;
            }
        }

        private bool? Execute(Job job)
        {
            // appId is unsigned, so this check only catches zero.
            if (appId <= 0)
            {
                Debug.LogError("Invalid AppId");
                CompleteWithFailure();
                return null;
            }

            var requestInteropRequest = new GetAppShopInfoInterop(appId);
            requestInteropRequest.CallBack = (NetRequestInterOpEventArgs _args) =>
            {
                // The error message is stored before the status is checked, so GetError reflects
                // the response whether or not it succeeded.
                this.message = _args.ErrorMessage;
                if (_args.Status == OperationStatus.Completed)
                {
                    // A completed request with no result bytes still counts as success and leaves
                    // result null, so callers must check GetResult for null.
                    if (_args.Result != null) SetResult(_args.Result);
                    CompleteWithSuccess();
                }
                else CompleteWithFailure();
            };
            SingletonSimple<InterOpQueueManager>.Instance.RequestTask(requestInteropRequest, job.id);
            return null;
        }

        /// <summary>
        /// Parses the NetGetAppInfoResponse bytes into plain lists. For example, a response with
        /// two cart configs and one currency yields cartConfigs of 2 and currencies of 1. If the
        /// bytes cannot be parsed, ParseFrom throws before result is replaced.
        /// </summary>
        internal void SetResult(byte[] data)
        {
            var info = NetGetAppInfoResponse.Parser.ParseFrom(data);
            // A new result object is built on each call, so repeated calls replace earlier data
            // rather than append to it.
            result = new GetAppInfoResult
            {
                assetCategoryID = info.AssetCategoryID,
                cartConfigs = new List<CartConfig>(),
                currencies = new List<CartCurrency>()
            };

            foreach (var netCartConfig in info.CartConfigs)
            {
                // The CartConfig constructor creates the tags and acceptedCurrency lists, which
                // the Add loops below rely on.
                var cart = new CartConfig
                {
                    id = netCartConfig.ID,
                    name = netCartConfig.Name,
                    rootCategoryID = netCartConfig.RootCategoryID
                };

                foreach (var tag in netCartConfig.Tags)
                {
                    cart.tags.Add(tag);
                }

                foreach (var currency in netCartConfig.AcceptedCurrency)
                {
                    cart.acceptedCurrency.Add(currency);
                }

                this.result.cartConfigs.Add(cart);
            }

            foreach (var currency in info.Currencies)
            {
                var cur = new CartCurrency
                {
                    currency = currency.Currency,
                    decimalPoints = currency.DecimalPoints,
                    name = currency.Name,
                    symbol = currency.Symbol,
                    isVirtual = currency.IsVirtual
                };

                this.result.currencies.Add(cur);
            }
        }
    }
}
