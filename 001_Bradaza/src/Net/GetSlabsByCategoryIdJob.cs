/*
 * Fetches the product slabs of a category as an asynchronous job and converts them into
 * GetProductSlabJob result objects. Execute rejects a zero category id; otherwise it queues a
 * request carrying a NetIDRequest with the single interop queue manager. On completion, the
 * callback stores the error message, parses any payload as a NetGetSlabsByIdResponse through
 * SetResult, and completes the job.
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
    /// <summary>
    /// Reuses the result and price types of GetProductSlabJob, so slabs from both jobs share one
    /// shape.
    /// </summary>
    public class GetSlabsByCategoryIdJob : ApiJobWithResult<List<GetProductSlabJob.GetProductSlabResult>, string>
    {
        string message;
        List<GetProductSlabJob.GetProductSlabResult> result;
        ulong categoryId;

        internal GetSlabsByCategoryIdJob(ulong categoryId)
        {
            this.name = "Bradaza.Net.GetSlabsByCategoryId: " + categoryId;
            this.categoryId = categoryId;
            this.function = Execute;
        }

        public override List<GetProductSlabJob.GetProductSlabResult> GetResult()
        {
            return result;
        }

        public override string GetError()
        {
            return message;
        }

        bool? Execute(Job job)
        {
            // The id is unsigned, so only 0 is rejected, and the job then fails without sending a
            // request.
            if (categoryId <= 0) {
                Debug.LogError("Invalid CategoryId");
                this.CompleteWithFailure();
                return null;
            }

            GetSlabsByCategoryIdInterop args = new GetSlabsByCategoryIdInterop(categoryId);
            args.CallBack = (_args) => {
                message = _args.ErrorMessage;
                if (_args.Status == OperationStatus.Completed) {
                    // A completed request with no payload succeeds with result still null.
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

        class GetSlabsByCategoryIdInterop : NetRequestInterOpEventArgs
        {
            public GetSlabsByCategoryIdInterop(ulong id)
            {
                this.NetType = Bradaza.Core.Net.Type.GetSlabsByCategoryId;
                this.Message = new NetIDRequest() { ID = id };
            }
        }

        void SetResult(byte[] data)
        {
            var response = NetGetSlabsByIdResponse.Parser.ParseFrom(data);
            result = new List<GetProductSlabJob.GetProductSlabResult>();
            foreach (var asset in response.Slabs)
            {
                // Both lists are created here, before the loops below add to them.
                var slab = new GetProductSlabJob.GetProductSlabResult() {
                    id = asset.ID,
                    name = asset.Name,
                    sku = asset.SKU,
                    url = asset.URL,
                    type = asset.Type,
                    imageURL = asset.ImageURL,
                    image = asset.Image,
                    hash = asset.Hash,
                    prices = new List<GetProductSlabJob.ProductPrice>(),
                    tags = new List<string>()
                };

                foreach (var price in asset.Prices)
                {
                    // price holds the display string, and priceAmount holds the numeric Price from
                    // the response.
                    var productPrice = new GetProductSlabJob.ProductPrice() {
                        price = price.DisplayPrice,
                        priceAmount = price.Price,
                        currency = price.Currency,
                        taxable = price.Taxable,
                    };

                    slab.prices.Add(productPrice);
                }

                // Tags are copied one by one into the slab's own list.
                foreach(var tag in asset.Tags) slab.tags.Add(tag);

                // There is one entry per slab, in the order the response lists them.
                result.Add(slab);
            }
        }
    }
}
