/*
 * Fetches one product slab by its numeric id as an asynchronous job and exposes it as a
 * GetProductSlabResult. The constructor points the job's function at Execute. Execute checks the
 * id, builds a GetProductSlabInterop request and hands it to the InterOpQueueManager singleton
 * under the job's id. The job finishes later, in the request callback: it stores the error
 * message, parses the returned bytes through SetResult on a completed response, and then calls
 * CompleteWithSuccess or CompleteWithFailure. GetResult and GetError only read the fields that the
 * callback fills.
 */
using System;
using System.Collections.Generic;
using Bradaza.Core;
using Bradaza.Net.Messages;
using Bradaza.Utils;
using UnityEngine;

namespace Bradaza.Net
{
    public class GetProductSlabJob : ApiJobWithResult<GetProductSlabJob.GetProductSlabResult, string>
    {
        /// <summary>
        /// Set from the callback's ErrorMessage whatever the status, so GetError can return text
        /// even after a successful request.
        /// </summary>
        private string message;

        public GetProductSlabResult result;

        public class ProductPrice
        {
            public string price { get; set; }
            public uint priceAmount { get; set; }
            public string currency { get; set; }
            public bool taxable { get; set; }
        }

        /// <summary>
        /// Flattened copy of the parsed response; GetSlabsByProductIdsJob builds one of these for
        /// each slab it receives.
        /// </summary>
        public class GetProductSlabResult
        {
            public ulong id;
            public string name;
            public string sku;
            public List <ProductPrice> prices;
            public string url;
            public string type;
            public string imageURL;
            public string image;
            public List <string> tags;
            public string hash;
        }

        private ulong productId;

        internal GetProductSlabJob(ulong productId)
        {
            name = $"Bradaza.Net.GetProductSlabJob: {productId}";
            this.productId = productId;
            function = Execute;
        }

        public override GetProductSlabResult GetResult() => result;
        public override string GetError() => message;

        private bool? Execute(Job job)
        {
            // productId is unsigned, so this check only rejects zero; the job then fails at once
            // without sending any request.
            if (productId <= 0)
            {
                Debug.LogError("Invalid ProductId");
                CompleteWithFailure();
                return null;
            }
            
            GetProductSlabInterop task = new GetProductSlabInterop(productId)
            {
                CallBack = (NetRequestInterOpEventArgs _args) =>
                {
                    message = _args.ErrorMessage;
                    if(_args.Status == OperationStatus.Completed)
                    {
                        // A completed response with no payload still counts as success, which
                        // leaves result null for GetResult.
                        if(_args.Result != null) SetResult(_args.Result);
                        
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
            // Parses the payload as a protobuf message. Each price maps DisplayPrice to the price
            // text and Price to priceAmount, and tags are copied into a new list, so result owns
            // all of its collections.
            NetGetProductSlabResponse slabResponse = NetGetProductSlabResponse.Parser.ParseFrom(data);
            result = new GetProductSlabResult
            {
                id = slabResponse.ID,
                name = slabResponse.Name,
                sku = slabResponse.SKU,
                url = slabResponse.URL,
                type = slabResponse.Type,
                imageURL = slabResponse.ImageURL,
                image = slabResponse.Image,
                hash = slabResponse.Hash,
                prices = new List<ProductPrice>(),
                tags = new List<string>()
            };

            foreach (var price in slabResponse.Prices)
            {
                var outprice = new ProductPrice
                {
                    price = price.DisplayPrice,
                    priceAmount = price.Price,
                    currency = price.Currency,
                    taxable = price.Taxable
                };
                result.prices.Add(outprice);
            }
            
            foreach (var tag in slabResponse.Tags)
            {
                result.tags.Add(tag);
            }

        }

        /// <summary>
        /// Request payload: the GetProductSlab net type plus a NetIDRequest that carries the single
        /// id.
        /// </summary>
        class GetProductSlabInterop : NetRequestInterOpEventArgs
        {
            public GetProductSlabInterop(ulong id)
            {
                NetType = Core.Net.Type.GetProductSlab;
                var body = new NetIDRequest
                {
                    ID = id
                };

                Message = body;
            }
        }

    }
}
