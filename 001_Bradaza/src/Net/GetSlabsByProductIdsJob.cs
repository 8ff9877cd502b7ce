/*
 * Fetches several product slabs in one request and returns them as a list of
 * GetProductSlabJob.GetProductSlabResult. It follows the same flow as the single-slab job. Execute
 * rejects an empty id list, queues a GetSlabsByProductIdsInterop with the InterOpQueueManager
 * under the job's id, and returns. The callback later records the error message, builds the list
 * through SetResult on a completed response, and finishes the job as a success or a failure.
 */
using System;
using System.Collections.Generic;
using Bradaza.Core;
using Bradaza.Net.Messages;
using Bradaza.Utils;
using UnityEngine;

namespace Bradaza.Net
{
    public class GetSlabsByProductIdsJob : ApiJobWithResult<List<GetProductSlabJob.GetProductSlabResult>, string>
    {
        private string message;
        public List<GetProductSlabJob.GetProductSlabResult> result;

        /// <summary>
        /// Kept by reference, not copied, so any change to the caller's list before Execute runs
        /// changes which ids are requested.
        /// </summary>
        List<ulong> ids;

        internal GetSlabsByProductIdsJob(List<ulong> ids)
        {
            name = $"{nameof(Bradaza)}.{nameof(Net)}.{nameof(GetSlabsByProductIdsJob)}";
            this.ids = ids;
            function = Execute;
        }

        public override List<GetProductSlabJob.GetProductSlabResult> GetResult() => result;
        public override string GetError() => message;

        private bool? Execute(Job job)
        {
            // Count is never negative, so this only catches an empty list, which fails at once
            // with no request sent.
            if(ids.Count <= 0)
            {
                Debug.LogError("Invalid product ids");
                CompleteWithFailure();
                return null;
            }
            
            GetSlabsByProductIdsInterop task = new GetSlabsByProductIdsInterop(ids)
            {
                CallBack = (NetRequestInterOpEventArgs _args) =>
                {
                    message = _args.ErrorMessage;
                    if(_args.Status == OperationStatus.Completed)
                    {
                        // A completed response without a payload still succeeds, but result stays
                        // null rather than becoming an empty list.
                        if(_args.Result != null) 
                            SetResult(_args.Result);
                        
                        CompleteWithSuccess();
                    }
                    else
                    {
                        CompleteWithFailure();
                    }
                }
            };  
            
            SingletonSimple <InterOpQueueManager>.Instance.RequestTask(task, job.id);

            return null;
        }

        void SetResult(byte[] data)
        {
            NetGetSlabsByIdResponse slabsByIdsResponse = NetGetSlabsByIdResponse.Parser.ParseFrom(data);
            // A fresh list is built on each parse, in the order of Slabs in the response. Each
            // slab is converted the same way GetProductSlabJob.SetResult converts a single
            // response.
            result = new List<GetProductSlabJob.GetProductSlabResult>();
            
            foreach (var slab in slabsByIdsResponse.Slabs)
            {
                GetProductSlabJob.GetProductSlabResult slabResult = new GetProductSlabJob.GetProductSlabResult
                {
                    id = slab.ID,
                    name = slab.Name,
                    sku = slab.SKU,
                    url = slab.URL,
                    type = slab.Type,
                    imageURL = slab.ImageURL,
                    image = slab.Image,
                    hash = slab.Hash,
                    prices = new List<GetProductSlabJob.ProductPrice>(),
                    tags = new List<string>()
                };

                foreach (var price in slab.Prices)
                {
                    var outprice = new GetProductSlabJob.ProductPrice
                    {
                        price = price.DisplayPrice,
                        priceAmount = price.Price,
                        currency = price.Currency,
                        taxable = price.Taxable
                    };
                    slabResult.prices.Add(outprice);
                }

                foreach (var tag in slab.Tags)
                {
                    slabResult.tags.Add(tag);
                }
                
                result.Add(slabResult);
            }
        }

        class GetSlabsByProductIdsInterop : NetRequestInterOpEventArgs
        {
            public GetSlabsByProductIdsInterop(List<ulong> ids)
            {
                NetType = Core.Net.Type.GetSlabsByProductId;
                var body = new NetListIDRequest();
                // The ids are copied into the repeated IDs field in the caller's order, duplicates
                // included.
                body.IDs.AddRange(ids);

                Message = body;
            }
        }

    }
}
