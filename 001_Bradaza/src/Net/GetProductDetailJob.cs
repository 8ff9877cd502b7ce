/*
 * Fetches the full description of one product by ID and turns the protobuf response into plain
 * result objects. The constructor records the ID and binds Execute, which rejects ID 0 and
 * otherwise queues a single-ID request interop on InterOpQueueManager, keyed by the job id. When
 * the interop reports back, the callback copies the error message, fills the result through
 * SetResult if bytes arrived, and completes the job. The three detail classes are plain data
 * holders, and the product's type string decides which of the type-specific ones gets filled.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Bradaza.Net
{
    public class ProductVirtualCurrencyTypeDetails
    {
        public UInt64 id;
        public string currency;
        public UInt32 amount;
    }

    public class ProductAssetTypeDetails
    {
        public UInt64 id;
        public List<string> assetGUIDs;
        /// <summary>
        /// Internal, so code outside this assembly can read the asset GUIDs but not the minimum
        /// price copied from the response.
        /// </summary>
        internal UInt32 minPrice;
    }

    public class GetProductDetailResult
    {
        public UInt64 id;
        public string name;
        public string sku;
        public string type;
        /// <summary>
        /// Reuses the price record defined by GetProductSlabJob, which holds the display price,
        /// currency and taxable flag.
        /// </summary>
        public List<GetProductSlabJob.ProductPrice> prices;
        public bool active;
        public string url;
        public bool variablePrice;
        public bool isBundle;
        public List<UInt64> subProductIDs;
        public bool bundlePrice;
        public bool hasStock;
        public UInt32 stockNum;
        public string description;
        public List<string> tags;
        public UInt64 createdTime;
        public List<string> imageURLs;
        public ProductAssetTypeDetails assetTypeDetails;
        public ProductVirtualCurrencyTypeDetails virtualCurrencyTypeDetails;
    }

    public class GetProductDetailJob : ApiJobWithResult<GetProductDetailResult, string>
    {
        String message = null;
        GetProductDetailResult result = null;
        UInt64 productId;
        internal GetProductDetailJob(UInt64 productId) {
            // The product ID is appended to the job name, e.g. "Bradaza.Net.GetProductDetailJob:
            // 42".
            name = "Bradaza.Net.GetProductDetailJob: " + productId;
            this.productId = productId;
            this.function = Execute;
        }

        public override GetProductDetailResult GetResult()
        {
            return result;
        }

        public override String GetError()
        {
            return message;
        }

        bool? Execute(Job job)
        {
            // productId is unsigned, so this check only rejects 0; the job then fails before any
            // request and message stays null.
            if (productId <= 0)
            {
                Debug.LogError("Invalid ProductId");
                CompleteWithFailure();
                return null;
            }
            
            GetProductDetailInterop interop = new GetProductDetailInterop(productId);
			interop.CallBack = (_args) => {
				// The error message is copied on success too, so GetError reflects whatever the
				// response carried.
				message = _args.ErrorMessage;
				if (_args.Status == OperationStatus.Completed) {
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

		/// <summary>
		/// Runs inside the interop callback before CompleteWithSuccess, so the result is in place
		/// by the time completion is signalled.
		/// </summary>
		void SetResult(byte[] data) {
            Messages.NetGetProductDetailResponse results = Messages.NetGetProductDetailResponse.Parser.ParseFrom(data);
            this.result = new GetProductDetailResult
            {
                id = results.ID,
                name = results.Name,
                sku = results.SKU,
                type = results.Type,
                active = results.Active,
                url = results.URL,
                variablePrice = results.VariablePrice,
                isBundle = results.IsBundle,
                bundlePrice = results.BundlePrice,
                hasStock = results.HasStock,
                stockNum = results.StockNum,
                description = results.Description,
                createdTime = results.CreatedTime,
                prices = new List<GetProductSlabJob.ProductPrice>(),
                subProductIDs = new List<ulong>(),
                imageURLs = new List<string>(),
                tags = new List<string>()
            };
            
            // Repeated response fields are copied element by element into the fresh lists created
            // above, rather than handing out the parsed message's collections.
            foreach (var q in results.Prices)
            {
                GetProductSlabJob.ProductPrice prod = new GetProductSlabJob.ProductPrice {
                    price = q.DisplayPrice,
                    currency = q.Currency,
                    taxable = q.Taxable
                };
                
                result.prices.Add(prod);
            }
            
            foreach (var q in results.SubProductIds)
                result.subProductIDs.Add(q);

            foreach (var q in results.ImageURLs)
                result.imageURLs.Add(q);

            foreach (var q in results.Tags)
                result.tags.Add(q);

            // Only type "asset" fills assetTypeDetails and only "virtual_currency" fills
            // virtualCurrencyTypeDetails. Any other type leaves both null, and neither branch
            // reads the other branch's details from the response.
            if (result.type == "asset")
            {
                result.assetTypeDetails = new ProductAssetTypeDetails()
                {
                    id= results.AssetTypeDetails.ID,
                    assetGUIDs = new List<string>(results.AssetTypeDetails.AssetGUIDs),
                    minPrice = results.AssetTypeDetails.MinPrices
                };
            }
            else if (result.type == "virtual_currency")
            {
                result.virtualCurrencyTypeDetails = new ProductVirtualCurrencyTypeDetails()
                {
                    id = results.VirtualCurrencyTypeDetails.ID,
                    currency = results.VirtualCurrencyTypeDetails.Currency,
                    amount = results.VirtualCurrencyTypeDetails.Amount
                };
            }
		}

		private class GetProductDetailInterop : NetRequestInterOpEventArgs
		{
            public GetProductDetailInterop(UInt64 id)
            {
                NetType = Core.Net.Type.GetProductDetail;
                Messages.NetIDRequest request = new Messages.NetIDRequest();
                request.ID = id;
                Message = request;
            }
		}
    }
}
