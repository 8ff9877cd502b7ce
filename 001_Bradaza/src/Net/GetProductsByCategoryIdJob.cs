/*
 * Lists every product in one category, producing a GetProductDetailResult per product in the same
 * shape GetProductDetailJob builds for a single product. Execute rejects category 0 and queues a
 * single-ID request on InterOpQueueManager, tagged with the job id. The callback stores the error
 * message, converts any response bytes via SetResult and completes the job. Results keep the order
 * of the response's Products list.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Bradaza.Net
{
    public class GetProductsByCategoryIdJob : ApiJobWithResult<List<GetProductDetailResult>, string>
    {
        String message = null;
        List<GetProductDetailResult> result = null;
        UInt64 categoryId;
        internal GetProductsByCategoryIdJob(UInt64 categoryId)
        {
            // The category ID goes into the job name, e.g.
            // "Bradaza.Net.GetProductsByCategoryIdJob: 7".
            name = "Bradaza.Net.GetProductsByCategoryIdJob: " + categoryId;
            this.categoryId = categoryId;
            this.function = Execute;
        }

        public override List<GetProductDetailResult> GetResult()
        {
            return result;
        }

        public override String GetError()
        {
            return message;
        }

        bool? Execute(Job job)
        {
            // categoryId is unsigned, so only 0 is refused; the job then fails without a request
            // and GetResult stays null.
            if (categoryId <= 0)
            {
                Debug.LogError("Invalid CategoryId");
                CompleteWithFailure();
                return null;
            }

            GetProductsByCategoryIdInterop interop = new GetProductsByCategoryIdInterop(categoryId);
            interop.CallBack = (_args) => {
                 message = _args.ErrorMessage;
                 if (_args.Status == OperationStatus.Completed) 
                 {
                     // If a completed response carries no bytes, the job still succeeds and
                     // GetResult returns null rather than an empty list.
                     if (_args.Result != null)
                         SetResult(_args.Result);
                     CompleteWithSuccess();
                 }
                 else
                     CompleteWithFailure();
            };

			Utils.SingletonSimple<Core.InterOpQueueManager>.Instance.RequestTask(interop, job.id);
            return null;
        }

        void SetResult(byte[] data)
        {
            // The category response is parsed with the NetGetProductsByIdResponse message type.
            // Each of its Products entries is mapped field by field, following the same rules as
            // SetResult in GetProductDetailJob.
            Messages.NetGetProductsByIdResponse results = Messages.NetGetProductsByIdResponse.Parser.ParseFrom(data);
            this.result = new List<GetProductDetailResult>();

            foreach (var r in results.Products)
            {
                GetProductDetailResult product = new GetProductDetailResult
                {
                    id = r.ID,
                    name = r.Name,
                    sku = r.SKU,
                    type = r.Type,
                    active = r.Active,
                    url = r.URL,
                    variablePrice = r.VariablePrice,
                    isBundle = r.IsBundle,
                    bundlePrice = r.BundlePrice,
                    hasStock = r.HasStock,
                    stockNum = r.StockNum,
                    description = r.Description,
                    createdTime = r.CreatedTime,
                    prices = new List<GetProductSlabJob.ProductPrice>(),
                    subProductIDs = new List<ulong>(),
                    imageURLs = new List<string>(),
                    tags = new List<string>()
                };

                // Prices are converted to GetProductSlabJob.ProductPrice, taking DisplayPrice as
                // the price.
                foreach (var q in r.Prices)
                {
                    GetProductSlabJob.ProductPrice prod = new GetProductSlabJob.ProductPrice
                    {
                        price = q.DisplayPrice,
                        currency = q.Currency,
                        taxable = q.Taxable
                    };

                    product.prices.Add(prod);
                }

                foreach (var q in r.SubProductIds)
                    product.subProductIDs.Add(q);

                foreach (var q in r.ImageURLs)
                    product.imageURLs.Add(q);

                foreach (var q in r.Tags)
                    product.tags.Add(q);

                // Type "asset" fills assetTypeDetails, "virtual_currency" fills
                // virtualCurrencyTypeDetails, and any other type leaves both null. For a category
                // of three products typed asset, virtual_currency and bundle, only the first two
                // get a details object.
                if (product.type == "asset")
                {
                    product.assetTypeDetails = new ProductAssetTypeDetails()
                    {
                        id = r.AssetTypeDetails.ID,
                        assetGUIDs = new List<string>(r.AssetTypeDetails.AssetGUIDs),
                        minPrice = r.AssetTypeDetails.MinPrices
                    };
                }
                else if (product.type == "virtual_currency")
                {
                    product.virtualCurrencyTypeDetails = new ProductVirtualCurrencyTypeDetails()
                    {
                        id = r.VirtualCurrencyTypeDetails.ID,
                        currency = r.VirtualCurrencyTypeDetails.Currency,
                        amount = r.VirtualCurrencyTypeDetails.Amount
                    };
                }

                // Each product is appended only after all its lists and details are filled.
                result.Add(product);
            }
        }

        private class GetProductsByCategoryIdInterop : NetRequestInterOpEventArgs
        {
            public GetProductsByCategoryIdInterop(UInt64 id)
            {
                // The request reuses the single-ID message, here carrying the category ID.
                NetType = Core.Net.Type.GetProductsByCategoryId;
                Messages.NetIDRequest request = new Messages.NetIDRequest();
                request.ID = id;
                Message = request;
            }
        }
    }
}
