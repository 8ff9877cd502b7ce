/*
 * Fetches the purchased products as an asynchronous job. Execute queues a request with the single
 * interop queue manager. Its callback stores the error message, builds a
 * GetPurchasedProductsResult through SetResult on success, and completes the job. SetResult turns
 * a missing payload into an empty result, so a successful job yields a non-null result object.
 */
using Bradaza.Utils;
using Bradaza.Core;
using System;
using Google.Protobuf;
using Bradaza.Net.Messages;
using System.Collections.Generic;
using UnityEngine;

namespace Bradaza.Net
{
    public class GetPurchasedProductsJob : ApiJobWithResult<GetPurchasedProductsJob.GetPurchasedProductsResult, string>
    {
        string message;
        GetPurchasedProductsResult result;

        internal GetPurchasedProductsJob()
        {
            this.name = "Bradaza.Net.GetPurchasedProducts";
            this.function = Execute;
        }

        public override GetPurchasedProductsResult GetResult()
        {
            return result;
        }

        public override string GetError()
        {
            return message;
        }

        bool? Execute(Job job)
        {
            GetPurchasedProductsInterop args = new GetPurchasedProductsInterop();
            args.CallBack = (_args) => {
                message = _args.ErrorMessage;
                if (_args.Status == OperationStatus.Completed) {
                    // No null check is needed here, because SetResult handles a null payload
                    // itself.
                    SetResult(_args.Result);
                    this.CompleteWithSuccess();
                } else {
                    this.CompleteWithFailure();
                }
            };

            SingletonSimple<Bradaza.Core.InterOpQueueManager>.Instance.RequestTask(args, job.id);
            return null;
        }

        class GetPurchasedProductsInterop : NetRequestInterOpEventArgs
        {
            public GetPurchasedProductsInterop()
            {
                this.NetType = Bradaza.Core.Net.Type.GetPurchasedProducts;
            }
        }

        void SetResult(byte[] data)
        {
            // A null payload yields a count of 0 and the empty asset list created by the
            // constructor.
            if (data == null) {
                result = new GetPurchasedProductsResult();
            } else {
                var response = NetGetPurchasedProductsResponse.Parser.ParseFrom(data);
                // count is copied from the response as sent; it is not derived from the number of
                // assets.
                result = new GetPurchasedProductsResult() {
                    count = response.Count,
                    assets = new List<GetPurchasedProductsResult.GetPurchasedProductsAsset>()
                };
                // Each response asset becomes one item holding its guid, name and thumbnail
                // strings, in response order.
                foreach (var asset in response.Assets)
                {
                    var item = new GetPurchasedProductsResult.GetPurchasedProductsAsset() {
                        guid = asset.Guid,
                        name = asset.Name,
                        thumbnail = asset.Thumbnail,
                    };

                    result.assets.Add(item);
                }
            }
        }

        /// <summary>
        /// The constructor sets count to 0 and assets to an empty list, so even an empty result has
        /// a non-null asset list.
        /// </summary>
        public class GetPurchasedProductsResult
        {
            public uint count;
            public List<GetPurchasedProductsAsset> assets;

            public GetPurchasedProductsResult()
            {
                count = 0;
                assets = new List<GetPurchasedProductsAsset>();
            }

            public class GetPurchasedProductsAsset
            {
                public string guid;
                public string name;
                public string thumbnail;
            }
        }
    }
}
