using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Bradaza.Asset;
using Bradaza.Core;
using static Bradaza.Core.LLAPI;
using Bradaza.Legacy;
using Bradaza.Net;
using Bradaza.Net.Messages;
using Bradaza.Utils;
using WelsaDex.Primitives;
using UnityEngine;

namespace Bradaza
{
    /// <summary>
    /// Static entry points for shop requests. Most methods build a job, link it to an optional
    /// parent job id and push it on the main queue, returning the job so the caller can watch its
    /// result; -1 is the default parent id.
    /// </summary>
    public static class Shop
    {
        /// <summary>
        /// Request details of a particular app from the shop server.
        /// Callback is NetGetAppInfoResponse returned from the shop server.
        /// </summary>
        public static GetAppShopInfoJob GetAppShopInfo(ulong appId, int parentJobId = -1)
        {
            var requestJob = new GetAppShopInfoJob(appId);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Request the client's closet.
        /// </summary>
        public static GetClosetJob GetCloset(int parentJobId = -1)
        {
            var requestJob = new GetClosetJob();
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Retrieve the list of guids to items the player has purchased recently.
        /// Blocks the calling thread until the result is available.
        /// </summary>
        public static List<string> GetClosetGuidsUpdated(int parentJobId = -1)
        {
            // The task object receives the interop callback and flags when its property is ready;
            // the polling loop below waits on that flag.
            var task = new FetchNetClosetUpdatedData();

            var closetRequest = new NetClosetUpdatedRequestInterOpEventArgs();
            closetRequest.OpType = OperationType.NetClosetUpdatedRequest;
            closetRequest.CallBack += task.CallBack;
            
            // The interop request is queued here, and its Fetch and FetchGetData run later, after
            // which the callback fills the task.
            SingletonSimple<InterOpQueueManager>.Instance.RequestTask(closetRequest, parentJobId);

            // Busy-waits in 5 ms steps with no timeout, so this returns only once the callback has
            // set the result. If the callback never fires, the caller is held forever, so avoid
            // calling this from a thread that the completion needs.
            while (task.IsPropertyAvailable == false)
            {
                System.Threading.Thread.Sleep(5);
            }

            // A set is used so that repeated guids from the native list come back once each; the
            // order of the returned list follows the set, not the native order.
            var returnedGuids = new HashSet<string>();

            foreach (var guid in task.propertyToFetch.ReturnedGuids)
            {
                if (returnedGuids.Contains(guid))
                {
                    // Duplicates are logged and dropped rather than treated as an error.
                    Debug.LogWarning("Found a duplicate guid during closet fetch: " + guid);
                    continue;
                }

                returnedGuids.Add(guid);
            }

            return new List<string>(returnedGuids);
        }

        /// <summary>
        /// Interop request for the list of recently updated closet guids. Fetch starts the native
        /// task and FetchGetData reads its results, so Fetch must run first to set TaskId.
        /// </summary>
        internal class NetClosetUpdatedRequestInterOpEventArgs : InterOpEventArgs
        {
            public List<string> ReturnedGuids = new List<string>();

            public Action<NetClosetUpdatedRequestInterOpEventArgs> CallBack { get; set; }

            public void Fetch()
            {
                // The native call returns the task handle, which is stored as TaskId and passed
                // back as a uint to the later data calls.
                TaskId = (TaskType) Bradaza.Core.Net.bradaza_net_closet();
                Status = OperationStatus.InProgress;
            }

            public void FetchGetData()
            {
                // Get the count of asset guids
                var assetCount = 0;

                // A nonzero native return counts as success and sets the count of guids to read.
                Status = Convert.ToBoolean(Bradaza.Core.Net.bradaza_net_closet_count_updated((uint)TaskId, out assetCount))
                    ? OperationStatus.Completed
                    : OperationStatus.Error;

                if (Status == OperationStatus.Completed)
                {
                    // Load all of the asset guids
                    IntPtr[] ptrArr = new IntPtr[assetCount];
                    // Slots whose native pointer is zero stay null in this array and are still
                    // copied into ReturnedGuids, so the list can hold null entries.
                    string[] assetGuids = new string[assetCount];

                    // The native call fills ptrArr with one string pointer per guid, and only a
                    // return of exactly 1 is accepted.
                    var result = Bradaza.Core.Net.bradaza_net_closet_guids_updated((uint)TaskId, ptrArr);
                    
                    if (result != 1)
                    {
                        Debug.LogError("net_closet_guids_updated failed with status: " + result);
                        Status = OperationStatus.Error;
                    }
                    else
                    {
                        for (var i = 0; i < assetCount; i++)
                        {
                            if (ptrArr[i] != IntPtr.Zero)
                            {
                                // Reads a fixed 36 characters from each pointer, the length of a
                                // guid in its hyphenated text form.
                                assetGuids[i] = Marshal.PtrToStringAnsi(ptrArr[i], 36);
                            }
                        }

                        // ReturnedGuids is replaced only on full success; on error it keeps its
                        // earlier value, which is an empty list unless something else has set it.
                        ReturnedGuids = new List<string>(assetGuids);
                    }
                }

                // Notify any listeners
                if (CallBack != null)
                {
                    // Task.Run runs the callback asynchronously on a thread-pool thread, so
                    // listeners must not touch Unity objects directly. The callback fires on error
                    // too, and listeners must check Status.
                    System.Threading.Tasks.Task.Run(() => CallBack(this));
                }
            }

        }

        
        /// <summary>
        /// Given an asset guid, fetches its information to be displayed at a later date.
        /// It doesn't actually return the thumbnail; it just contains the data so it
        /// can be regenerated.
        /// </summary>
        public static void GetAssetInfo(string assetGuid, Action<AssetInfo> callback, int parentJobId = -1)
        {
            // Unlike the job-based methods, this returns nothing; the result arrives only through
            // the callback, off the main thread.
            var requestInteropRequest = new AssetInfoRequestInterOpEventArgs();
            requestInteropRequest.OpType = OperationType.AssetInfoRequest;
            // The wrapper lambda is there so that a null callback is allowed; on error the
            // callback still runs with ReturnedAssetInfo left null.
            requestInteropRequest.CallBack += (AssetInfoRequestInterOpEventArgs assetInfoInterop) =>
            {
                if (callback != null)
                {
                    callback(assetInfoInterop.ReturnedAssetInfo);
                }
            };
            requestInteropRequest.RequestedGuid = assetGuid;

            SingletonSimple<InterOpQueueManager>.Instance.RequestTask(requestInteropRequest, parentJobId);
        }
        
        /// <summary>
        /// Interop request for one asset's name, locality, schematic type, thumbnail and
        /// compatibility data. Fetch must run before FetchGetData.
        /// </summary>
        internal class AssetInfoRequestInterOpEventArgs : InterOpEventArgs
        {
            public string RequestedGuid;

            public AssetInfo ReturnedAssetInfo;

            public Action<AssetInfoRequestInterOpEventArgs> CallBack { get; set; }

            public void Fetch()
            {
                TaskId = (TaskType) Wrapper.bradaza_asset_info_get(RequestedGuid);
                Status = OperationStatus.InProgress;
            }

            public void FetchGetData()
            {
                IntPtr name = IntPtr.Zero;
                IntPtr compat = IntPtr.Zero;
                int nameLen = 0;
                int thumbLen = 0;
                string strName;
                IntPtr thumbnail = IntPtr.Zero;
                int thumbnailSize = 0;
                bool isLocal = false;
                int schematicType = 0;
                // Every out value is valid only when the native call reports success.
                Status =
                    Convert.ToBoolean(
                        Wrapper.bradaza_asset_info_data((uint) TaskId, out name, out nameLen, out thumbnail,
                            out thumbnailSize, out isLocal, out schematicType))
                        ? OperationStatus.Completed
                        : OperationStatus.Error;

                if (Status == OperationStatus.Completed)
                {
                    // Convert asset info data
                    ReturnedAssetInfo = new AssetInfo();
                    var strBytes = new byte[nameLen];
                    // The name is read as nameLen raw bytes and decoded as UTF-8, so the native
                    // side does not need to add a terminator.
                    Marshal.Copy(name, strBytes, 0, nameLen);
                    strName = Encoding.UTF8.GetString(strBytes);
                    
                    ReturnedAssetInfo.asset_name = strName;
                    ReturnedAssetInfo.asset_guid = RequestedGuid;
                    // The isLocal flag maps onto the downloaded or need-download locality.
                    ReturnedAssetInfo.asset_status = isLocal ? ASSET_LOCALITY.DOWNLOADED : ASSET_LOCALITY.NEED_DOWNLOAD;
                    ReturnedAssetInfo.schematic_type = (SchematicType) schematicType;

                    // Attempt to load thumbnail
                    if (thumbnail != IntPtr.Zero && thumbnailSize != 0)
                    {
                        // The thumbnail bytes are copied so the data stays usable after the native
                        // buffer goes away.
                        ReturnedAssetInfo.thumbnail_bytes = new byte[thumbnailSize];
                        Marshal.Copy(thumbnail, ReturnedAssetInfo.thumbnail_bytes, 0, thumbnailSize);

                        PrimitiveThumbnailContainer ptc = new PrimitiveThumbnailContainer();

                        // Check if it's a primitive thumbnail first
                        if (ptc.ReadFromBytes(ReturnedAssetInfo.thumbnail_bytes))
                        {
                            ReturnedAssetInfo.thumbnail_bytes = ptc.ThumbnailData.RawData.ToArray();
                        }
                    }

                    // Fetch compatible
                    Wrapper.bradaza_asset_info_compat((uint)TaskId, out compat, out thumbLen);

                    // The out value named thumbLen is the length of the compatibility blob, not of
                    // the thumbnail. A zero length leaves the compatibility lists as they were.
                    if (thumbLen > 0)
                    {
                        byte[] compatData = new byte[thumbLen];
                        Marshal.Copy(compat, compatData, 0, thumbLen);
                        // Parsing the protobuf blob throws on malformed data, and an exception
                        // here stops the callback below from ever running.
                        var compatible = PrimitiveCompatibility.Parser.ParseFrom(compatData);
                        ReturnedAssetInfo.compatibleRigs.AddRange(compatible.RigGuids);
                        ReturnedAssetInfo.compatibleMeshes.AddRange(compatible.MeshGuids);
                        ReturnedAssetInfo.regions.AddRange(compatible.Tags);
                    }
                }

                // Notify any listeners
                if (CallBack != null)
                {
                    // Runs asynchronously on a thread-pool thread and fires on both success and
                    // error.
                    System.Threading.Tasks.Task.Run(() => CallBack(this));
                }
            }
        }

        /// <summary>
        /// Request category node and all product ids owned by this category.
        /// </summary>
        public static GetCategoryFullJob GetCategoryFull(ulong categoryId, int parentJobId = -1)
        {
            var requestJob = new GetCategoryFullJob(categoryId);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Request detail of a category.
        /// </summary>
        public static GetCategoryDetailJob GetCategoryDetail(ulong categoryId, int parentJobId = -1)
        {
            var requestJob = new GetCategoryDetailJob(categoryId);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Request a compact representation of a product to show in a slab.
        /// </summary>
        public static GetProductSlabJob GetProductSlab(ulong productId, int parentJobId = -1)
        {
            var requestJob = new GetProductSlabJob(productId);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Request detail of a product to show in detail page.
        /// </summary>
        public static GetProductDetailJob GetProductDetail(ulong productId, int parentJobId = -1)
        {
            var requestJob = new GetProductDetailJob(productId);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Fetch the billing list.
        /// </summary>
        public static GetBillingListJob GetBillingList(int parentJobId = -1)
        {
            var requestJob = new GetBillingListJob();
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Add a billing information in server.
        /// </summary>
        public static AddBillingJob AddBilling(AddBillingJob.AddBilling billing, int parentJobId = -1)
        {
            var requestJob = new AddBillingJob(billing);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Remove a billing information from server.
        /// </summary>
        public static RemoveBillingJob RemoveBilling(string billingId, int parentJobId = -1)
        {
            var requestJob = new RemoveBillingJob(billingId);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Set a billing information to default.
        /// </summary>
        public static SetDefaultBillingJob SetDefaultBilling(string billingId, int parentJobId = -1)
        {
            var requestJob = new SetDefaultBillingJob(billingId);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Request the balance of a currency.
        /// </summary>
        public static GetCurrencyBalanceJob GetCurrencyBalance(string currencyType, int parentJobId = -1)
        {
            var requestJob = new GetCurrencyBalanceJob(currencyType);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Retrieve products matching the list of asset guids.
        /// </summary>
        public static GetProductsByAssetsJob GetProductsByAssets(List<string> guids, int parentJobId = -1)
        {
            var requestJob = new GetProductsByAssetsJob(guids);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Retrieve asset guids matching the list of product ids.
        /// </summary>
        public static GetAssetsByProductsJob GetAssetsByProducts(List<ulong> ids, int parentJobId = -1)
        {
            var requestJob = new GetAssetsByProductsJob(ids);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Fetch the cart.
        /// </summary>
        public static GetCartJob GetCart(UInt64 cartConfigId, int parentJobId = -1)
        {
            // An empty qualifier is what the overload without a qualifier passes on.
            return GetCart(cartConfigId, string.Empty, parentJobId);
        }

        /// <summary>
        /// Fetch the cart.
        /// </summary>
        public static GetCartJob GetCart(UInt64 cartConfigId, string cartQualifier, int parentJobId = -1)
        {
            var requestJob = new GetCartJob(cartConfigId, cartQualifier);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Setup the cart.
        /// </summary>
        public static SetupCartJob SetupCart(UInt64 cartConfigId, string currency, int parentJobId = -1)
        {
            // Passes an empty cart qualifier, the same as the GetCart overload without one.
            return SetupCart(cartConfigId, currency, string.Empty, parentJobId);
        }

        /// <summary>
        /// Setup the cart.
        /// </summary>
        public static SetupCartJob SetupCart(UInt64 cartConfigId, string currency, string cartQualifier,
            int parentJobId = -1)
        {
            var requestJob = new SetupCartJob(cartConfigId, currency, cartQualifier);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Add to cart.
        /// </summary>
        public static AddToCartJob AddToCart(AddToCartJob.AddCartParameter cart, int parentJobId = -1)
        {
            var requestJob = new AddToCartJob(cart);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Clear cart.
        /// </summary>
        public static ClearCartJob ClearCart(UInt64 cartConfigId, int parentJobId = -1)
        {
            // Passes an empty cart qualifier, the same as the GetCart overload without one.
            return ClearCart(cartConfigId, string.Empty, parentJobId);
        }

        /// <summary>
        /// Clear cart.
        /// </summary>
        public static ClearCartJob ClearCart(UInt64 cartConfigId, string cartQualifier, int parentJobId = -1)
        {
            var requestJob = new ClearCartJob(cartConfigId, cartQualifier);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Remove from cart.
        /// </summary>
        public static RemoveFromCartJob RemoveFromCart(RemoveFromCartJob.RemoveCartParameter cart, int parentJobId = -1)
        {
            var requestJob = new RemoveFromCartJob(cart);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Update cart.
        /// </summary>
        public static UpdateCartJob UpdateCart(UpdateCartJob.UpdateCartParameter cart, int parentJobId = -1)
        {
            var requestJob = new UpdateCartJob(cart);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Init a new checkout.
        /// </summary>
        public static CheckOutInitJob CheckOutInit(CheckOutInitJob.CheckOutInitParameter checkout, int parentJobId = -1)
        {
            var requestJob = new CheckOutInitJob(checkout);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Update and complete a checkout.
        /// </summary>
        public static CheckOutJob CheckOut(CheckOutJob.CheckOutParameter checkout, int parentJobId = -1)
        {
            var requestJob = new CheckOutJob(checkout);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Success callback after successful payment.
        /// </summary>
        public static CheckOutSuccessJob CheckOutSuccess(string orderId, int parentJobId = -1)
        {
            var requestJob = new CheckOutSuccessJob(orderId);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Request a list of compact representation of a list of products to show in a slab.
        /// </summary>
        public static GetSlabsByProductIdsJob GetSlabsByProductIds(List<ulong> ids, int parentJobId = -1)
        {
            var requestJob = new GetSlabsByProductIdsJob(ids);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Request a list of compact representation of products inside a given category node.
        /// </summary>
        public static GetSlabsByCategoryIdJob GetSlabsByCategoryId(ulong categoryId, int parentJobId = -1)
        {
            var requestJob = new GetSlabsByCategoryIdJob(categoryId);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Request a list of product ids inside a given category node.
        /// </summary>
        public static GetProductsByCategoryIdJob GetProductsByCategoryId(ulong categoryId, int parentJobId = -1)
        {
            var requestJob = new GetProductsByCategoryIdJob(categoryId);
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }

        /// <summary>
        /// Get a list of products the user has purchased.
        /// </summary>
        public static GetPurchasedProductsJob GetPurchasedProducts(int parentJobId = -1)
        {
            var requestJob = new GetPurchasedProductsJob();
            requestJob.parentId = parentJobId;
            MainQueue.Instance.Push(requestJob);
            return requestJob;
        }
    }
}
