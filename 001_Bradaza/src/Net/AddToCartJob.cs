/*
 * Sends an add-to-cart request for one product and turns the reply into a CartResult. The
 * constructor stores the parameters and sets Execute as the job function. Execute checks them,
 * builds an AddToCartInterop message and queues it on the shared InterOpQueueManager under the
 * job's id. The queued operation's callback stores the error message, parses the reply bytes
 * through SetResult and then marks the job as succeeded or failed. GetResult and GetError then
 * read the stored fields.
 */
using System;
using System.Collections.Generic;
using Bradaza.Core;
using Bradaza.Utils;
using Bradaza.Net;
using Bradaza.Net.Messages;
using Bradaza.Utils;
using Bradaza.Core;
using Bradaza.Net;
using Bradaza.Net.Messages;

namespace Bradaza.Net
{
    public class AddToCartJob : ApiJobWithResult<CartResult, string>
    {
        string message;
        CartResult result;
        AddCartParameter cart;

        internal AddToCartJob(AddCartParameter cart)
        {
            name = string.Format("Bradaza.Net.AddToCartJob");
            this.cart = cart;
            function = Execute;
        }

        public override CartResult GetResult()
        {
            return result;
        }

        public override string GetError()
        {
            return message;
        }

        /// <summary>
        /// Returns null on every path. The outcome is reported through CompleteWithSuccess or
        /// CompleteWithFailure instead: at once when validation fails, or later from the callback.
        /// </summary>
        private bool? Execute(Job job)
        {
            if (!cart.Valid())
            {
                UnityEngine.Debug.LogError("Invalid AddToCart cart");
                CompleteWithFailure();
                return null;
            }

            var addToCartInterop = new AddToCartInterop(cart);
            // The message is stored whatever the status, so GetError can hold text even after
            // success. A completed reply with no bytes still succeeds and leaves GetResult null;
            // any other status fails the job.
            addToCartInterop.CallBack = (_args) =>
            {
                message = _args.ErrorMessage;
                if (_args.Status == OperationStatus.Completed)
                {
                    if (_args.Result != null)
                        SetResult(_args.Result);
                    CompleteWithSuccess();
                }
                else
                    CompleteWithFailure();
            };

            SingletonSimple<InterOpQueueManager>.Instance.RequestTask(addToCartInterop, job.id);
            return null;
        }

        /// <summary>
        /// Parses the reply as a NetCartResponse. The two lists are created empty in the
        /// initializer so the loops below can append one CartProduct per product and one
        /// CartCurrency per valid currency, in reply order. A reply with no products yields an
        /// empty list, not null.
        /// </summary>
        void SetResult(byte[] data)
        {
            var resObj = NetCartResponse.Parser.ParseFrom(data);

            result = new CartResult
            {
                customerID = resObj.CustomerID,
                qualifier = resObj.Qualifier,
                cartConfigID = resObj.CartConfigID,
                subtotal = resObj.DisplaySubTotal,
                calcedTotal = resObj.DisplayCalcedTotal,
                createdTime = resObj.CreatedTime,
                lastModifiedTime = resObj.LastModifiedTime,
                salesVersion = resObj.SalesVersion,
                products = new List<CartProduct>(),
                currency = resObj.Currency,
                validCurrencies = new List<CartCurrency>(),
                isEmpty = resObj.IsEmpty
            };

            foreach (var p in resObj.Products)
            {
                CartProduct productObj = new CartProduct
                {
                    productID = p.ProductID,
                    name = p.Name,
                    sku = p.Sku,
                    productOptions = p.ProductOptions,
                    type = p.Type,
                    imageURL = p.ImageURL,
                    basePrice = p.DisplayBasePrice,
                    price = p.DisplayPrice,
                    qty = p.Qty,
                    createdTime = p.CreatedTime
                };

                result.products.Add(productObj);
            }

            foreach (var c in resObj.ValidCurrencies)
            {
                CartCurrency currencyObj = new CartCurrency
                {
                    currency = c.Currency,
                    name = c.Name,
                    symbol = c.Symbol,
                    decimalPoints = c.DecimalPoints,
                    isVirtual = c.IsVirtual
                };

                result.validCurrencies.Add(currencyObj);
            }
        }

        class AddToCartInterop : NetRequestInterOpEventArgs
        {
            public AddToCartInterop(AddCartParameter cart)
            {
                // NetType selects which network operation is run, and Message carries the request
                // body built below.
                NetType = Core.Net.Type.AddToCart;
                
                NetAddToCartRequest reqObject = new NetAddToCartRequest()
                {
                    CartConfigId = cart.cartConfigId,
                    ProductId = cart.productId,
                    ProductQty = cart.productQty,
                    CartQualifier = cart.cartQualifier
                };

                Message = reqObject;
            }
        }

        #region Data Structure

        public class AddCartParameter : CartParameter
        {
            public ulong productId;
            public uint productQty;

            /// <summary>
            /// Requires a nonzero productId and a cartConfigId above zero. productId is a ulong, so
            /// the &lt;= 0 test catches only zero. productQty and cartQualifier are not checked, so
            /// a quantity of 0 passes.
            /// </summary>
            public override bool Valid()
            {
                if (cartConfigId <= 0 || productId <= 0)
                    return false;
                return true;
            }
        }

        #endregion
    }
}
